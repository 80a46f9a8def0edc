/*
 * Adds an extra skin to the body named HANDOverclockedBody using meshes, materials and an icon
 * from an asset bundle embedded in the assembly. Start stores the plugin instance, loads the
 * bundle into a static field, hooks language loading to define the skin's name token and schedules
 * skin creation for when the body catalog is available. The bundle's three materials are given a
 * shader loaded through Addressables. Skin creation temporarily hooks SkinDef.Awake, builds a
 * SkinDef field by field through TryCatchThrow, and appends it to the model's skin controller and
 * the catalog's skin table.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using System.Collections.Generic;

using BepInEx;
using BepInEx.Logging;

using RoR2;
using RoR2.ContentManagement;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.AsyncOperations;

using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;

namespace HopooHANDSkin
{
	[BepInPlugin("com.GarbeNex.HopooHANDSkin", "HopooHANDSkin", "1.0.0")]
	public class HopooHANDSkinPlugin : BaseUnityPlugin
	{
		private void Start()
		{
			Instance = this;

			// The bundle goes into the static assetBundle field, which every later LoadAsset call
			// reads; the stream is disposed once the bundle has been loaded from it.
			using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HopooHANDSkin.garbenexhopoohandskin"))
			{
				assetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
			}

			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
			// The hook object is discarded, so the language hook stays in place.
			_=new Hook(typeof(Language).GetMethod(nameof(Language.LoadStrings)), typeof(HopooHANDSkinPlugin).GetMethod(nameof(LanguageLoadStrings), BindingFlags.NonPublic | BindingFlags.Static));

			ReplaceShaders();
		}

		static void ReplaceShaders()
		{
			LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
			"Assets/Resources/HANDMat.mat",
				"Assets/Resources/Materials/HammerMat.mat",
				"Assets/Resources/DroneMat.mat");
		}

		static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
		{
			// WaitForCompletion blocks until the shader has loaded, so every material in the loop
			// below gets the same loaded shader.
			Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
			foreach (string materialPath in materialPaths)
			{
				Material material = assetBundle.LoadAsset<Material>(materialPath);

				material.shader = shader;
				// Elsewhere in this class the list is only added to; it keeps a reference to each
				// edited material.
				materialsWithRoRShader.Add(material);
			}
		}

		static readonly List<Material> materialsWithRoRShader = new List<Material>();

		static void LanguageLoadStrings(Action<Language> orig, Language self)
		{
			// The original loader runs first, so the token set next is added on top of the strings
			// it loads.
			orig(self);

			self.SetStringByToken("GARBENEX_SKIN_HOPOOHANDSKINDEF_NAME", "HP-00");
		}

		// RoR2 //

		static void Nothing(Action<SkinDef> orig, SkinDef self) { }

		static void BodyCatalogInit()
		{
			// ScriptableObject.CreateInstance runs Awake, so hooking SkinDef.Awake with the empty
			// Nothing handler skips it while the new skin is created; the hook is removed once the
			// skin has been added.
			MethodInfo skinDefAwakeMethodInfo = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
			HookEndpointManager.Add(skinDefAwakeMethodInfo, new Action<Action<SkinDef>, SkinDef>(Nothing));

			AddHANDOverclockedBodyHopooHANDSkinDefSkin();

			HookEndpointManager.Remove(skinDefAwakeMethodInfo, new Action<Action<SkinDef>, SkinDef>(Nothing));
		}

		static void AddHANDOverclockedBodyHopooHANDSkinDefSkin()
        {
			string bodyName = "HANDOverclockedBody";
			string skinName = "HopooHANDSkinDef";

			// setup
			try
			{
				// find body prefab

				GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);

				// Each early return logs a warning and leaves the body's skins unchanged.
				if (!bodyPrefab)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");

					return;
				}

				// model

				ModelLocator model = bodyPrefab.GetComponent<ModelLocator>();

				if (!model)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelLocator)}\" component");

					return;
				}

				// model skin controller

				GameObject modelPrefab = model.modelTransform.gameObject;
				ModelSkinController skinController = modelPrefab ? modelPrefab.GetComponent<ModelSkinController>() : null;

				if (!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelSkinController)}\" component");

					return;
				}

				// renderers

				Renderer[] renderers = modelPrefab.GetComponentsInChildren<Renderer>(true);

				// create

				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

				// config

				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\HopooHANDSkin\\Icons\\HopooHANDSkinDefIcon.png"));

				skin.name = skinName;
				skin.nameToken = "GARBENEX_SKIN_HOPOOHANDSKINDEF_NAME";
				skin.rootObject = modelPrefab;

				// The model's first existing skin becomes the base skin; an empty skins array
				// throws here, and the error is reported as "Base Skins".
				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
				{
					skinController.skins[0]
				});

				// Yields null when no unlockable has the cached name "HP-00".
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "HP-00"));

				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());

				// Fixed renderer indices 0, 1 and 4 mean the model needs at least five renderers,
				// counting inactive ones; with fewer, the index error is reported as "Renderer
				// Infos".
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] {
					new CharacterModel.RendererInfo
					{
						defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/HANDMat.mat"),
						defaultShadowCastingMode = ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers[0],
					},
					new CharacterModel.RendererInfo
					{
						defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Materials/HammerMat.mat"),
						defaultShadowCastingMode = ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers[1],
					},
					new CharacterModel.RendererInfo
					{
						defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/DroneMat.mat"),
						defaultShadowCastingMode = ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers[4],
					}
				});

				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] {
					new SkinDef.MeshReplacement
					{
						mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\HopooHANDSkin\\Meshes\\HAN-DMesh.mesh"),
						renderer = renderers[0],
					},
					new SkinDef.MeshReplacement
					{
						mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\HopooHANDSkin\\Meshes\\HANDHammerMesh.mesh"),
						renderer = renderers[1],
					}
				});

				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());

				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				// add skin

				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;

				// The catalog's entry for this body is set to the resized array, which the catalog
				// does not yet hold.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
			}
			catch (FieldException ex)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
				InstanceLogger.LogError(ex.InnerException);
			}
			catch (Exception ex)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogError(ex);
			}
		}

		/// <summary>
		/// Wraps any exception from the action in a FieldException labelled with message; a null
		/// action does nothing.
		/// </summary>
		static void TryCatchThrow(string message, Action action)
		{
			try
			{
				action?.Invoke();
			}
			catch (Exception innerEx)
			{ 
				throw new FieldException(message, innerEx);
			}
		}

		class FieldException : Exception
		{
			public FieldException(string message, Exception innerException) : base(message, innerException) { }
		}

		internal static HopooHANDSkinPlugin Instance { get; private set; }
		/// <summary>
		/// Null until Start assigns Instance.
		/// </summary>
		internal static ManualLogSource InstanceLogger => Instance?.Logger;

		static AssetBundle assetBundle;
	}
}
