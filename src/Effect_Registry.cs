using System.Collections.Generic;
using ItemManager;

namespace LootBox;

internal static class Effect_Registry
{
	/// <summary>
	/// The opening effects come from the same bundle as the boxes. The names are the options that
	/// the OpenSfxPrefab and OpenVfxPrefab config entries list.
	/// </summary>
	internal static void RegisterEffects()
	{
		List<string> Effect_Asset_List = new()
		{
			"sound_open_01",
			"sound_open_02",
			"sound_open_03",
			"sound_open_04",
			"sound_open_05",
			"gold_effect",
			"blue_effect",
			"green_effect",
			"purple_effect"
		};

		// Registered with ZNetScene only, which is where PlayOpenEffects looks them up.
		foreach (string effect_asset_name in Effect_Asset_List)
		{
			PrefabManager.RegisterPrefab("rd_box", effect_asset_name);
		}
	}
}
