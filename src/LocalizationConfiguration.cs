/*
 * Overrides the library's system language lookup and returns the base result unchanged.
 */
using RalteNex;
using UnityEngine;

public class LocalizationConfiguration: RalteNex.LocalizationConfiguration
{
	public override SystemLanguage GetSystemLanguage()
	{
		return base.GetSystemLanguage();
	}
}
