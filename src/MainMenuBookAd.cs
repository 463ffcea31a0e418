/*
 * Decides once, at Start, whether the main menu shows a link to another book and in what form,
 * then wires every child button to open the first working link from
 * Game.AnotherBookAdUrlsGooglePlay. The mode comes from a fixed chain of checks. With no URLs, the
 * whole object is removed. The static show flag forces the popping bubble, and an unfinished game
 * gets the plain cloud. A finished game gets the bubble at most once per DaysBeforeAd days,
 * tracked by a UTC timestamp in PlayerPrefs. The highest player level across all save slots is
 * gathered so each tap can be logged with it.
 */
using Braveland.GameData;
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;


public class MainMenuBookAd : MonoBehaviour
{
    public const string AnotherBookAdDateKey = "AnotherBookAdDate";
    public const double DaysBeforeAd = 3.0;
    public const int MinLevel = 2;

    /// <summary>
    /// Set elsewhere to force mode 2 on the next Start; cleared after each Start, so it applies to
    /// one menu visit only.
    /// </summary>
    public static bool show;
    public GameObject bubble;
    public GameObject cloud;

    [NonSerialized]
    private string[] _urls;
    [NonSerialized]
    private int _level;
    // 0 - not show, 1 - another book, 2 - instead of another book
    [NonSerialized]
    private int? _mode;

    private void Start()
    {
        _urls = GetUrls();

        // Another book button 
        if (!_mode.HasValue && (_urls == null || _urls.Length ==0))
            _mode = 0;
        if (!_mode.HasValue && show)
            _mode = 2;
        if (!_mode.HasValue && PlayerPrefs.GetInt(ProductsManager.CurrentProduct.GameCompletedPrefsKey, 0) == 0)
            _mode = 1;

        // Finished game: bubble if no date is stored, the stored date can't be parsed, or now has
        // reached it, otherwise cloud. Whenever the bubble wins, the next allowed time becomes now
        // plus DaysBeforeAd, so a bubble shown at 10:00 blocks the next one until 10:00 three days
        // later.
        if (!_mode.HasValue)
        {
            _mode = 1;
            var date = DateTime.UtcNow;
            var str = PlayerPrefs.GetString(AnotherBookAdDateKey);
            if (!String.IsNullOrEmpty(str))
            {
                DateTime adDate;
                if (DateTime.TryParseExact(str, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal, out adDate))
                {
                    if (date >= adDate)
                        _mode = 2;
                }
                else
                    _mode = 2;
            }
            else
                _mode = 2;

            if (_mode == 2)
            {
                PlayerPrefs.SetString(AnotherBookAdDateKey, date.AddDays(DaysBeforeAd).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
            }
        }
        show = false;

        // Every path above assigns _mode, so the lifted comparison never sees null here.
        if (_mode > 1)
        {
            Destroy(cloud);
            StartCoroutine(PopCoroutine());
        }
        else if (_mode == 1)
        {
            Destroy(bubble);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        for (var i = 0; i < Save.SlotCount; i++)
        {
            var save = Save.PeekSaveAtSlot(i);
            if (save != null && save.Player != null && save.Player.Level > _level)
                _level = save.Player.Level;
        }

        foreach (var butt in GetComponentsInChildren<PPButtonBase>())
            butt.Tap = OnTap;
    }

    private IEnumerator PopCoroutine()
    {
        yield return null;

        // The loader is looked up once, and the loop ends when that object is destroyed, so the
        // bubble animation starts only after the loading screen is gone.
        var loader = (Loader)FindObjectOfType(typeof(Loader));
        while (loader)
            yield return null;

        bubble.GetComponent<Animator>().Play("Start");
    }

    private void OnTap(PPButtonBase button)
    {
        StatisticsManager.current.LogAnotherBookAd(_level, _mode ?? 0);
        // URLs are tried in order, stopping at the first non-empty one that OpenUrl reports as
        // opened.
        if (_urls != null)
            for (var i = 0; i < _urls.Length; i++)
                if (!String.IsNullOrEmpty(_urls[i]) && RalteNex.PlatformUtilities.OpenUrl(_urls[i]))
                    break;
    }

    private string[] GetUrls()
    {
        return Game.AnotherBookAdUrlsGooglePlay;
    }
}
