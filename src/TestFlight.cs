/*
 * Static entry points; each method body is empty, so calls have no effect.
 */
using UnityEngine;

public static class TestFlight 
{
  public static void TakeOff(string token) {
  }

  public static void PassCheckpoint(string checkpoint) {
  }

  public static void Log(string msg) {
  }

  public static void Crash() {
  }
}
