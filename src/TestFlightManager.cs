/*
 * A global singleton whose awake, checkpoint and crash methods do nothing. LogCallback joins log
 * type, message and stack trace into one TestFlight.Log call.
 */
using UnityEngine;
using System;

public class TestFlightManager : GlobalSingletonBehaviour<TestFlightManager> {

  protected override void DoAwake() {
  }

  protected override void DoDestroy() {
    base.DoDestroy();
  }

  public void Checkpoint(string name) {
  }

  public void Crash() {
  }

  private static void LogCallback(string condition, string stackTrace, LogType type) {
    TestFlight.Log(type + ": " + condition + Environment.NewLine + stackTrace);
  }
}
