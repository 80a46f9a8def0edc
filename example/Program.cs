/*
 * Runs the plug-in once outside the game and prints what it added. It registers a shader under the
 * game's key and starts the plug-in. It then builds a HAND body whose model has one default skin
 * and five child renderers, and hands that body to BodyCatalog, which runs whatever waits on the
 * catalog's availability. After the strings load, each skin of the body is printed with its name,
 * its materials and their shaders, and its mesh replacements.
 */
using System;
using System.Collections.Generic;

using HopooHANDSkin;

using RoR2;

using UnityEngine;
using UnityEngine.AddressableAssets;

Addressables.gameAssets["RoR2/Base/Shaders/HGStandard.shader"] = new Shader { name = "HGStandard" };
new GameObject("BepInEx_Manager").AddComponent<HopooHANDSkinPlugin>();

// The game's data fills the default skin, so its Awake is not called here.
GameObject body = new GameObject("HANDOverclockedBody");
GameObject model = new GameObject("mdlHAND");
body.AddComponent<ModelLocator>().modelTransform = model.transform;
model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = "skinHANDDefault", nameToken = "DEFAULT_SKIN", rootObject = model } };
for (int i = 0; i < 5; i++)
{
	new GameObject($"Renderer{i}").AddComponent<Renderer>().gameObject.transform.SetParent(model.transform);
}
BodyCatalog.SetBodyPrefabs(new[] { body });
Language language = new Language(new Dictionary<string, string> { ["DEFAULT_SKIN"] = "Default" });
// Strings load after the catalog, so a skin name set on each LoadStrings shows up in the printout.
language.LoadStrings();

foreach (SkinDef skin in BodyCatalog.skins[0])
{
	Console.WriteLine($"{skin.name}: {language.GetLocalizedStringByToken(skin.nameToken)}");
	foreach (CharacterModel.RendererInfo info in skin.rendererInfos)
	{
		Console.WriteLine($"  {info.renderer.gameObject.name}: {info.defaultMaterial.name} on {info.defaultMaterial.shader.name}");
	}
	foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements)
	{
		Console.WriteLine($"  {replacement.renderer.gameObject.name}: {replacement.mesh.name}");
	}
}
