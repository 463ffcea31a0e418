using UnityEngine;
using RalteNex.Flurry;


public sealed class StatisticsManager : GlobalSingletonBehaviour<StatisticsManager>
{
  protected override void DoAwake() {
#if DEBUG
    bool debugLog = true;
#else
    bool debugLog = false;
#endif
    FlurryManager.current.Initialize("YOUR_FLURRY_API_KEY", debugLog);
    Activate();
  }


  protected override void DoDestroy() {
    Deactivate();
  }
  
  
  void OnApplicationPause(bool pause) {
    if (pause)
      Deactivate();
    else
      Activate();
  }


  private void Activate() {
    FlurryManager.current.StartSession();
  }


  private void Deactivate() {
    FlurryManager.current.StopSession();
  }


  public void LogBanner(string id) {
    FlurryManager.current.LogEvent("Banner", "id", id);
  }

  public void LogNewGame(int difficulty) {
    FlurryManager.current.LogEvent("NewGame", "difficulty", difficulty.ToString());
  }

  public void LogCrossPromoTap() {
    FlurryManager.current.LogEvent("CrossPromoClicked");
  }

  public void LogBannerShow(int version, string banner) {
    FlurryManager.current.LogEvent("CrossPromoShown", 
      "version", version.ToString(), "banner", banner);
  }

  public void LogBannerOpen(int version, string banner) {
    FlurryManager.current.LogEvent("CrossPromoOpened",
      "version", version.ToString(), "banner", banner);
  }

  public void LogAnotherBookAd(int maxLevel, int mode) {
    FlurryManager.current.LogEvent("AnotherBook", "level", maxLevel.ToString(), "mode", mode.ToString());
  }

  public void LogDungeonEnter(int difficulty, int index) {
    FlurryManager.current.LogEvent("DungeonEnter" + difficulty, "index", index.ToString());
  }

  public void LogDungeonWin(int difficulty, int index) {
    FlurryManager.current.LogEvent("DungeonWin" + difficulty, "index", index.ToString());
  }

  public void LogLevel(string name, int difficulty) {
    FlurryManager.current.LogEvent("Victory", "level", name, "difficulty", difficulty.ToString());
  }

  public void LogSurvivalWave(int wave, int score) {
    FlurryManager.current.LogEvent("SurvivalWave",
      "wave", (wave + 1).ToString(),
      "score", score.ToString());
  }

  public void LogSurvivalFinish(int rank, int score) {
    FlurryManager.current.LogEvent("SurvivalFinish",
      "rank", rank.ToString(),
      "score", score.ToString());
  }

  public void LogSurvivalStart() {
    FlurryManager.current.LogEvent("SurvivalStart");
  }

  public void LogSurvivalOpen() {
    FlurryManager.current.LogEvent("SurvivalOpen");
  }
}
