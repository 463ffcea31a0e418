/*
 * Per-product configuration: identifiers, resource paths, music names, available achievements and
 * a PlayerPrefs key. MapSocialIds is NonSerialized, so it has to be assigned in code.
 */
using System;
using GooglePlayGames;
using UnityEngine;

namespace Braveland.GameData
{
    public sealed class ProductInfo
    {
        public int Id;
        public string Path;
        public string MusicMenu;
        public string MusicTheme;
        public string LoaderPath;
        public string MainLoaderPath;
        public string CreditsPath;
        public string[] AvailableAchievements;

        [NonSerialized]
        public Action<PlayGamesPlatform> MapSocialIds;

        public string GameCompletedPrefsKey;
    }
}
