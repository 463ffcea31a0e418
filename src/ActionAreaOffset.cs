/*
 * Serializable column and row offset that ActionArea adds to the target tile's index to find each
 * tile it hits.
 */
using System;

[Serializable]
public class ActionAreaOffset
{
	public int x;
	public int y;
}
