// Stand-in for UnityEngine.SceneManagement: a load happens at the next frame step and calls the layout the host registered.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal string sceneName;
		bool done;

		public bool isDone { get { return done; } }

		// 0.9 while waiting for allowSceneActivation, as Unity reports it.
		public float progress { get { return done ? 1f : 0.9f; } }

		public bool allowSceneActivation { get; set; } = true;

		internal void Complete()
		{
			done = true;
		}

		protected internal override bool IsDone()
		{
			return done;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName);
		}

		// Destroys the root objects not kept by DontDestroyOnLoad and calls the scene's layout, at the next frame step.
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation { sceneName = sceneName };
			Engine.pendingScene = op;
			return op;
		}

		public static Scene GetActiveScene()
		{
			return new Scene { name = Engine.activeScene };
		}
	}
}
