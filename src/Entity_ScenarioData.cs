/*
 * Holds named sheets of scenario rows as a ScriptableObject, each row being Name, Command, two
 * data strings and a Comment.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entity_ScenarioData : ScriptableObject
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

		public string Name;
		public string Command;
		public string Data;
		public string Data2;
		public string Comment;
	}
}
