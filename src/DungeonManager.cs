/*
 * Keeps the player's unlocked and cleared dungeon id lists in one lazily created instance. The
 * lists are loaded from PlayerPrefs at construction and written back through Save after every
 * change. GetDungeonList turns unlocked ids into table rows. The reset methods clear progress, and
 * ResetAllDungeonData also wipes every dungeon's stored layout through DungeonAreaManager.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class DungeonManager {

	const string KEY_LIST_UNLOCKED  = "DungeonManager.listUnlocked"; 
	const string KEY_LIST_CLEARED   = "DungeonManager.listCleared"; 

	PlayerData playerData;

	DungeonData dungeonData;

	static DungeonManager instance;

	public List<int> ListUnlocked { get { return listUnlocked; } }
	public List<int> ListCleared  { get { return listCleared; } }

	public static DungeonManager GetInstance()
	{
		if ( instance == null ) {
			instance = new DungeonManager();
		}
		return instance;
	}
	
	/// <summary>
	/// Field initializers run before the constructor body, so these lists already exist when the
	/// constructor calls Load.
	/// </summary>
	List<int> listUnlocked = new List<int> ();
	List<int> listCleared  = new List<int> ();

	public DungeonManager()
	{
		playerData = PlayerData.GetInstance(); 
		dungeonData = DungeonData.GetInstance();

		Load();
	}

	string GetKey( string key ) {
		return SettingData.GetKey ( key );
	}

	//
	// Save & Load
	//
	public void Save() {
		string setString;

		setString = Lib.GetStringByIntList( listUnlocked );
		PlayerPrefs.SetString( GetKey( KEY_LIST_UNLOCKED ), setString ); 

		setString = Lib.GetStringByIntList( listCleared );
		PlayerPrefs.SetString( GetKey( KEY_LIST_CLEARED ), setString ); 
	}

	public void Load() {
		string loadString;

		loadString = PlayerPrefs.GetString( GetKey(  KEY_LIST_UNLOCKED), "" );
		Lib.SetIntListByString( listUnlocked, loadString );

		loadString = PlayerPrefs.GetString( GetKey(  KEY_LIST_CLEARED), "" );
		Lib.SetIntListByString( listCleared, loadString );
	}

	//
	// Dungeon制御
	//

	public List < Entity_DungeonData.Param > GetDungeonList() {
		List < Entity_DungeonData.Param > list =new List < Entity_DungeonData.Param >();

		// 解禁済みダンジョンをレベル降順リストに
		foreach ( int dungeonId in listUnlocked ) {
			Entity_DungeonData.Param data = dungeonData.GetData( dungeonId );
			if ( data != null ) {
				list.Add( data );
			}
		}

		// Sorted by Level, highest first; ids with no table row were skipped above.
		list.Sort( (a, b) =>
		{
			return b.Level - a.Level;
		} );
		return list;
	}

	// ダンジョンの解禁
	public void AddDungeon( int dungeonId ) {
		// Saves only when the id is new, so repeated unlocks change nothing.
		if( !listUnlocked.Contains( dungeonId ) ) {
			listUnlocked.Add( dungeonId );
			Save();
		}
	}

	//
	// ダンジョンデータをすべて初期化
	//
	public void ResetAllDungeonData()
	{
		// DungeonAreaManager.Load(dungeonId)の情報を削除
		foreach ( Entity_DungeonData.Param data in dungeonData.List ) {
			// Clears the saved layout and marker of every dungeon in the table, while unlocks
			// stay.
			if ( data != null ) {
                 DungeonAreaManager.ResetDungeon(data.Id);
            }
		}

        // クリア情報を削除
        listCleared.Clear();
        Save();
	}

	// クリア済みチェック
	public bool IsCleared( int dungeonId ) {
		return ( listCleared.Contains( dungeonId ) );
	}
		
	// クリア済みダンジョンの追加
	public void AddClearedDungeon( int dungeonId ){
		if ( !IsCleared( dungeonId ) ) {
			listCleared.Add( dungeonId );
			Save();
		}
	}

	/// <summary>
	/// Clears unlock and clear progress but leaves stored dungeon layouts, unlike
	/// ResetAllDungeonData.
	/// </summary>
	public void ResetAllDungeonUnlockState() {
		listCleared.Clear();
		listUnlocked.Clear();

		Save();
	}
}
