/*
 * Abstract backend that reads and writes named JSON values, with optional setup and teardown
 * hooks.
 */
using LitJson;
using RalteNex;
using UnityEngine;

namespace Braveland.GameData
{
	public abstract class SaveStorage : System.IDisposable
    {
		public abstract JValue Read(string name);

		public abstract void Write(string name, JValue data);

		public virtual void Initialize()
		{

		}

		public virtual void Dispose()
		{

		}
	}
}
