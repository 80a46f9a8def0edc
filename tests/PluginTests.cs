/*
 * xUnit tests for the HAN-D skin plug-in, run against the stubs. The constructor resets the static
 * state the tests share and starts a fresh plug-in. Load then builds a body prefab with the parts
 * each test asks for and registers it with BodyCatalog, which fires the catalog's availability.
 * The tests check the appended skin, the localized skin name, and that each broken prefab adds no
 * skin and logs a warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using HopooHANDSkin;

using RoR2;
using RoR2.ContentManagement;

using UnityEngine;
using UnityEngine.AddressableAssets;

using Xunit;

public class PluginTests
{
	static readonly Shader shader = new Shader();
	readonly StringWriter log = new StringWriter();

	public PluginTests()
	{
		Addressables.gameAssets["RoR2/Base/Shaders/HGStandard.shader"] = shader;
		// After an earlier test's Load the static struct stays available, so without this reset
		// anything passed to CallWhenAvailable would run at once, before the body exists.
		BodyCatalog.availability = default;
		// The stub logger writes to Console, so warnings land in log for the theory to search.
		Console.SetOut(log);
		new GameObject("BepInEx").AddComponent<HopooHANDSkinPlugin>();
	}

	static ModelSkinController Load(string name = "HANDOverclockedBody", bool locator = true, bool controller = true, int skins = 1, int renderers = 5)
	{
		GameObject body = new GameObject(name);
		GameObject model = new GameObject("mdlHAND");
		if (locator)
		{
			body.AddComponent<ModelLocator>().modelTransform = model.transform;
		}
		ModelSkinController skinController = controller ? model.AddComponent<ModelSkinController>() : null;
		skinController?.skins = Enumerable.Range(0, skins).Select(i => new SkinDef()).ToArray();
		for (int i = 0; i < renderers; i++)
		{
			// The model has no Renderer of its own, so GetComponentsInChildren lists these
			// children in the order they were added.
			new GameObject("").AddComponent<Renderer>().gameObject.transform.SetParent(model.transform);
		}
		BodyCatalog.SetBodyPrefabs(new[] { body });
		return skinController;
	}

	[Fact]
	public void StartGivesTheBundleMaterialsTheGameShader()
	{
		Assert.All(Load().skins[1].rendererInfos, info => Assert.Same(shader, info.defaultMaterial.shader));
	}

	[Fact]
	public void SkinNameIsSetAfterEveryLanguageLoad()
	{
		Language language = new Language(new Dictionary<string, string> { ["HAND"] = "HAN-D" });
		language.LoadStrings();
		// LoadStrings replaces the token table, so a name that survives a second call must have
		// been set again after each load.
		language.LoadStrings();
		Assert.Equal("HP-00", language.GetLocalizedStringByToken("GARBENEX_SKIN_HOPOOHANDSKINDEF_NAME"));
		Assert.Equal("HAN-D", language.GetLocalizedStringByToken("HAND"));
	}

	[Fact]
	public void SkinIsAppendedWithAwakeHeldOffOnlyMeanwhile()
	{
		UnlockableDef unlockable = new UnlockableDef { cachedName = "HP-00" };
		ContentManager.unlockableDefs = new[] { unlockable };
		ModelSkinController skinController = Load();
		// The unlockable is reset right after Load, so it can be found only while the skin is
		// built.
		ContentManager.unlockableDefs = Array.Empty<UnlockableDef>();

		SkinDef skin = skinController.skins[1];
		Assert.Same(skinController.skins, BodyCatalog.skins[0]);
		Assert.Equal(2, skinController.skins.Length);
		Assert.Same(skinController.skins[0], Assert.Single(skin.baseSkins));
		Assert.Same(unlockable, skin.unlockableDef);
		Renderer[] renderers = skinController.gameObject.GetComponentsInChildren<Renderer>(true);
		Assert.Equal(new[] { renderers[0], renderers[1], renderers[4] }, skin.rendererInfos.Select(info => info.renderer));
		Assert.Equal(new[] { "HAN-DMesh", "HANDHammerMesh" }, skin.meshReplacements.Select(replacement => replacement.mesh.name));
		// Awake still runs after loading: a fresh SkinDef has no rootObject, so its Awake throws.
		Assert.Throws<NullReferenceException>(() => ScriptableObject.CreateInstance<SkinDef>());
	}

	[Theory]
	[InlineData("Missing", true, true, 1, 5, "doesn't exist")]
	[InlineData("", false, true, 1, 5, "have \"ModelLocator\"")]
	[InlineData("", true, false, 1, 5, "have \"ModelSkinController\"")]
	[InlineData("", true, true, 0, 5, "Field causing issue: Base Skins")]
	[InlineData("", true, true, 1, 4, "Field causing issue: Renderer Infos")]
	public void FailureIsLoggedAndNoSkinIsAdded(string name, bool locator, bool controller, int skins, int renderers, string warning)
	{
		// Without a controller Load returns null, and ?? 1 then matches skins = 1; otherwise the
		// array must keep its length. With the "Missing" prefix, no prefab has the expected name.
		Assert.Equal(skins, Load(name + "HANDOverclockedBody", locator, controller, skins, renderers)?.skins.Length ?? 1);
		Assert.Contains(warning, log.ToString());
	}
}
