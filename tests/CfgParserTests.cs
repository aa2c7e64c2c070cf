/*
 * Checks that LootBoxPlugin.ParseCfgSources turns a map of file names to CFG texts into box
 * definitions keyed by section name. It also checks that each kind of malformed input throws an
 * InvalidOperationException whose message gives the reason. The valid case runs under a culture
 * that uses a comma as its decimal separator, so it also checks that "12.5" still parses as twelve
 * and a half.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace LootBox.Tests
{
    public class CfgParserTests
    {
        [Fact]
        public void ValidFileWithCommentsCrlfAmountsAndCommaDecimalCulture()
        {
            // The current culture is saved so the finally block can restore it; other tests share
            // the process and would otherwise parse under the comma culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo commaDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            commaDecimal.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = commaDecimal;
            try
            {
                // This input covers both comment styles, CRLF line ends, a section name padded
                // with spaces, spaces around values and a blank line between sections.
                Dictionary<string, LootBoxDefinition> parsed = LootBoxPlugin.ParseCfgSources(new Dictionary<string, string>
                {
                    ["a.cfg"] = "# comment\r\n// comment\r\n[ box_a ]\r\nCoins = 12.5, 7, 2\r\n\r\n[box_b]\r\nAmber=100,1-3,1\r\n"
                });

                Assert.Equal(new[] { "box_a", "box_b" }, parsed.Keys.OrderBy(k => k));
                LootRewardDefinition coins = Assert.Single(parsed["box_a"].rewards);
                // A single amount such as "7" sets both amount_min and amount_max to 7.
                Assert.Equal(("Coins", 12.5f, 7, 7, 2), (coins.item, coins.chance, coins.amount_min, coins.amount_max, coins.quality));
                LootRewardDefinition amber = Assert.Single(parsed["box_b"].rewards);
                // A range "1-3" splits into amount_min 1 and amount_max 3.
                Assert.Equal((1, 3), (amber.amount_min, amber.amount_max));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Each case passes only a fragment of the expected message. The "-5" case expects an empty
        /// amount_min, so a leading minus is read as a range separator, not as a sign.
        /// </summary>
        [Theory]
        [InlineData("empty section name", "[ ]\nCoins=1,1,1")]
        [InlineData("duplicated prefab section", "[a]\nCoins=1,1,1\n[a]\nAmber=1,1,1")]
        [InlineData("outside of a section", "Coins=1,1,1\n[a]")]
        [InlineData("invalid reward syntax", "[a]\nCoins=")]
        [InlineData("exactly 3 values", "[a]\nCoins=1,1")]
        [InlineData("invalid chance 'x'", "[a]\nCoins=x,1,1")]
        [InlineData("Valid range is 0 to 100", "[a]\nCoins=100.5,1,1")]
        [InlineData("invalid amount 'x'", "[a]\nCoins=1,x,1")]
        [InlineData("invalid amount_min ''", "[a]\nCoins=1,-5,1")]
        [InlineData("Minimum is 1", "[a]\nCoins=1,0,1")]
        [InlineData("lower than amount_min", "[a]\nCoins=1,5-3,1")]
        [InlineData("invalid quality 0", "[a]\nCoins=1,1,0")]
        [InlineData("has no rewards", "[a]\n[b]\nCoins=1,1,1")]
        [InlineData("Duplicate box prefab detected across CFG files: a", "[a]\nCoins=1,1,1", "[a]\nAmber=1,1,1")]
        public void BrokenCfgIsRefusedWithItsReason(string reason, params string[] files)
        {
            // The file texts are named by position, "0.cfg", "1.cfg" and so on, so the last case
            // gets two files that both define section [a].
            Dictionary<string, string> sources = files.Select((text, i) => (text, i)).ToDictionary(f => f.i + ".cfg", f => f.text);

            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => LootBoxPlugin.ParseCfgSources(sources));
            Assert.Contains(reason, error.Message);
        }
    }
}
