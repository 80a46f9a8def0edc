// Stand-in for the game's classes that the plug-in and its host use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
	public class Language
	{
		readonly Dictionary<string, string> gameStrings;
		Dictionary<string, string> stringsByToken;

		public Language(Dictionary<string, string> gameStrings)
		{
			this.gameStrings = gameStrings;
		}

		/// <summary>
		/// The game reads its strings from language files, but this stub copies the table given to
		/// the constructor. Each call replaces the table, so tokens set before it are lost.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadStrings() => stringsByToken = new Dictionary<string, string>(gameStrings);

		public void SetStringByToken(string token, string localizedString) => stringsByToken[token] = localizedString;

		public string GetLocalizedStringByToken(string token) => stringsByToken.GetValueOrDefault(token, token);
	}

	public struct ResourceAvailability
	{
		bool available;
		Action onAvailable;

		public void CallWhenAvailable(Action callback)
		{
			onAvailable += callback;
			if (available)
			{
				MakeAvailable();
			}
		}

		public void MakeAvailable()
		{
			available = true;
			onAvailable?.Invoke();
			onAvailable = null;
		}
	}

	/// <summary>
	/// This stub declares no members, but the game declares BodyIndex.None as -1, which is what
	/// FindBodyIndex gives for a prefab not in the catalog.
	/// </summary>
	public enum BodyIndex
	{
	}

	public static class BodyCatalog
	{
		public static ResourceAvailability availability;
		public static SkinDef[][] skins;
		static GameObject[] bodyPrefabs;

		public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
		{
			bodyPrefabs = newBodyPrefabs;
			skins = bodyPrefabs.Select(prefab => prefab.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
			availability.MakeAvailable();
		}

		public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

		public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
	}

	public class ModelLocator : MonoBehaviour
	{
		public Transform modelTransform;
	}

	public class ModelSkinController : MonoBehaviour
	{
		public SkinDef[] skins;
	}

	public class CharacterModel
	{
		public struct RendererInfo
		{
			public Material defaultMaterial;
			public ShadowCastingMode defaultShadowCastingMode;
			public bool ignoreOverlays;
			public Renderer renderer;
		}
	}

	public class UnlockableDef : ScriptableObject
	{
		public string cachedName;
	}

	public class SkinDef : ScriptableObject
	{
		public Sprite icon;
		public string nameToken;
		public GameObject rootObject;
		public SkinDef[] baseSkins;
		public UnlockableDef unlockableDef;
		public GameObjectActivation[] gameObjectActivations;
		public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
		public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
		public MinionSkinReplacement[] minionSkinReplacements;
		public ProjectileGhostReplacement[] projectileGhostReplacements;
		Renderer[] bakedRenderers;

		// Bakes the skin, so it fails on one with no root object yet.
		void Awake()
		{
			bakedRenderers = rootObject.GetComponentsInChildren<Renderer>(true);
		}

		public struct GameObjectActivation { }

		public struct MeshReplacement
		{
			public Mesh mesh;
			public Renderer renderer;
		}

		public struct MinionSkinReplacement { }

		public struct ProjectileGhostReplacement { }
	}
}

namespace RoR2.ContentManagement
{
	public static class ContentManager
	{
		public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
	}
}
