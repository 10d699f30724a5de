/*
 * Holds named sheets of string rows as a ScriptableObject, each row pairing an Enum name with
 * Japanese and English text.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entity_StringData : ScriptableObject
{
	public List<Sheet> sheets = new List<Sheet> ();

	[System.Serializable]
	public class Sheet
	{
		public string name = string.Empty;
		public List<Param> list = new List<Param>();
	}
	[System.Serializable]
	public class Param
	{

		public string Enum;
		public string Jp;
		public string En;
	}
}
