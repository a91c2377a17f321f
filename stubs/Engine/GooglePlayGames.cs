// Stand-in for Unity's Social API and the Google Play Games plugin: records the achievement reports, talks to no service.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	// Signs in at once: there is no service to ask.
	public class LocalUser : ILocalUser
	{
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			if (callback != null) callback(true);
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		// Every ReportProgress call, in order: achievement id and progress.
		public static readonly List<KeyValuePair<string, double>> reported = new List<KeyValuePair<string, double>>();

		public static ILocalUser localUser { get; } = new LocalUser();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			reported.Add(new KeyValuePair<string, double>(achievementID, progress));
			if (callback != null) callback(true);
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public static readonly PlayGamesClientConfiguration DefaultConfiguration = new PlayGamesClientConfiguration();

		public class Builder
		{
			/// <summary>
			/// Build gives a configuration that holds no settings, while the plugin's builder
			/// carries the options set on it.
			/// </summary>
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static bool DebugLogEnabled;

		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public bool activated;
		public PlayGamesClientConfiguration configuration = PlayGamesClientConfiguration.DefaultConfiguration;

		// Every IncrementAchievement call, in order: achievement id and steps.
		public readonly List<KeyValuePair<string, int>> incremented = new List<KeyValuePair<string, int>>();

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			Instance.configuration = configuration;
		}

		public static PlayGamesPlatform Activate()
		{
			Instance.activated = true;
			return Instance;
		}

		public ILocalUser localUser { get { return UnityEngine.Social.localUser; } }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			UnityEngine.Social.ReportProgress(achievementID, progress, callback);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			incremented.Add(new KeyValuePair<string, int>(achievementID, steps));
			// Records the steps and reports success at once, while the plugin sends the increment
			// to Play Games and passes on the service's answer.
			if (callback != null) callback(true);
		}
	}
}
