/*
 * Extension helpers that cast each Scene value to int, use it as a build index and look the scene
 * up through SceneManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Util.Scenes
{
	public static class SceneUtil
	{
		public static void MoveGameObjectToScene(this GameObject target, Scene scene)
		{
			SceneManager.MoveGameObjectToScene(target, SceneManager.GetSceneByBuildIndex((int) scene));
		}

		public static bool IsInSceneGameObject(this GameObject target, Scene scene)
		{
			// Compares the object's scene with the scene at that build index.
			return target.scene == SceneManager.GetSceneByBuildIndex((int) scene);
		}
		
		// シーンがロードされているかどうか
		public static bool IsLoaded(this Scene scene)
		{
			return SceneManager.GetSceneByBuildIndex((int) scene).isLoaded;
		}
	}
}
