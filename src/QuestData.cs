/*
 * Loads the quest table from the Resources asset Data/QuestData into one lazily created shared
 * instance and works on the first sheet's rows. Lookups scan those rows and return the first
 * match. Each row's kill count can be written to one comma-separated save string, read back from
 * such a string, or reset to zero.
 */
using PreviewLabs;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class QuestData {
	private const string data_file = "Data/QuestData";
	private static QuestData instance = null;

	private Entity_QuestData	data = null;
	private List< Entity_QuestData.Param >	list;
	public List< Entity_QuestData.Param > ListQuest { get { return list; } }

	// シングルトン
	public static QuestData	GetInstance()
	{
		if ( instance == null ) {
			instance = new QuestData();
		}
		return	instance;
	}

	// コンストラクタ
	public QuestData()
	{
		GetExcelData();
	}

	// Excelのデータを取得する
	private void	GetExcelData()
	{
		data = Resources.Load( data_file ) as Entity_QuestData;
		if ( data == null ) {
			Debug.Log( "Excel Data Read Error!" );
			return;
		}
		list = data.sheets[ 0 ].list;

		// 文字列から数値に直して扱う
		foreach ( Entity_QuestData.Param param in list ) {
			// Runs once per row during construction, so every row has been through it before any
			// lookup reads it.
			param.InitString();
		}
	}

	// アイテムデータを取得する
	public Entity_QuestData.Param	GetItemData( int itemId )
	{
		foreach ( Entity_QuestData.Param param in list ) {
			// Linear scan: with duplicate Ids the earliest row wins, and a missing Id gives null.
			if ( param.Id ==  itemId ) {
				return	param;
			}
		}
		return	null;
	}

	//=========================================================================
	//=========================================================================

	// 全クエストのキルカウントを文字列で保存するフォーマットで返す
	public string	GetStringKeyAmountList()
	{
		string	data = "";
		foreach ( Entity_QuestData.Param param in list ) {
			// Adds the separator only between entries, so Ids 1 and 2 with counts 3 and 0 give
			// "1:3,2:0", and an empty list gives "".
			if ( data.Length > 0 ) {
				data +=  SEPARATOR;
			}
			data  +=  string.Format( "{0}:{1}", param.Id, param.CountKeyAmount );
		}
		return	data;
	}

	// セーブデータから各クエストのキルカウントを初期化する
	public void	InitGetKeyAmount( string save_data )
	{
		string[]	list = save_data.Split( SEPARATOR );
		foreach ( string data in list ) {
			string[]	split = data.Split( ':' );
			// Skips entries without exactly one colon, including the single empty entry that an
			// empty save string splits into.
			if ( split.Length == 2 ) {
				// A bad number skips only its own entry and the rest still load; Ids with no
				// matching quest are ignored.
				try {
					int	id = System.Convert.ToInt32( split[ 0 ] );
					int	count = System.Convert.ToInt32( split[ 1 ] );
					Entity_QuestData.Param	param = GetItemData( id );
					if ( param != null ) {
						param.SetCountKeyAmount( count );
					}
				} catch ( System.Exception ex ) {
					Debug.LogErrorFormat( "InitGetKeyAmount: exception = {0}\n{1}", data, ex.StackTrace );
				}
			}
		}
	}

	// 各クエストのキルカウントを初期化
	public void InitAllKeyAmount()
	{
		foreach ( Entity_QuestData.Param param in list ) {
			param.SetCountKeyAmount( 0 );
		}
	}

	const char SEPARATOR = ',';

	//=========================================================================
	//=========================================================================

	// キャラクターのクエストを取得
	public Entity_QuestData.Param	GetCharacterQuest( int charaId )
	{
		foreach ( Entity_QuestData.Param quest in list ) {
			if ( quest.IsCharacterQuest && quest.RequestCharacterId == charaId ) {
				return	quest;
			}
		}

		return	null;
	}
}
