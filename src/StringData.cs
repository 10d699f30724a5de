/*
 * Serves localized text for the Str enum from the Resources asset Data/StringData through one
 * lazily created shared instance. Each Str value is used as a row index into the first sheet, and
 * the row's Jp or En column is chosen by the current language. The language is read from
 * PreviewLabs.PlayerPrefs when the instance is built and written back whenever SetLanguage changes
 * it. Names can also be mapped back to Str values so text can be looked up by string.
 */
using UnityEngine;
using UnityEngine.UI;
using PreviewLabs;

public class StringData {
	private const string data_file = "Data/StringData";

	private Entity_StringData	data = null;

	/// <summary>
	/// Cached Str names ordered by Str value, which GetStr uses to turn a name into a Str by
	/// position.
	/// </summary>
	private string[]	listStrName;

	//=========================================================================
	// バージョンアップしても変えない文字列のシリアライズセーブキー
	private const string		KEY_LANGUAGE  = "StringData.Language";

	public enum Lang {
		Japanese,
		English,
	}
	private Lang	lang;
	public Lang Language { get { return lang; } }

	//=========================================================================
	private static StringData instance = null;

	// シングルトン
	public static StringData	GetInstance()
	{
		if ( instance == null ) {
			instance = new StringData();
		}
		return	instance;
	}

	// コンストラクタ
	public StringData()
	{
		if ( instance != null ) {
			Debug.LogError( "StringData is already exist!" );
		}

		listStrName = System.Enum.GetNames( typeof(Str) );

		GetExcelData();

		// セーブデータから読み込む
		Load();
	}

	// Excelのデータを取得する
	private void	GetExcelData()
	{
		data = Resources.Load( data_file ) as Entity_StringData;
		if ( data == null ) {
			Debug.Log( "Excel Data Read Error!" );
			return;
		}
	}

	//=========================================================================

	void Start() {
	}

	void Update () {
		
	}

	// 文字列取得
	public static string Get( Str id )
	{
		StringData	self = GetInstance();
		string	text = "";
		if ( self != null ) {
			text = self.GetStringData( (int)id );
		}
		return	text;
	}

	// 文字列フォーマット取得
	public static string Format( Str id, string data )
	{
		// Get's result serves as the format string, so data fills its {0} placeholder.
		return	string.Format( Get( id ), data );
	}
	public static string Format( Str id, int data )
	{
		return	string.Format( Get( id ), data );
	}

	//-------------------------------------------------------------------------

	// 現在の設定言語は日本語ですか？
	// 複数箇所の実装を簡略化
	public static bool	IsLangJp()
	{
		StringData	self = GetInstance();
		if ( self != null ) {
			return	( self.lang == Lang.Japanese );
		}
		Debug.LogError( "IsLangJp: No String Data" );
		return	true;
	}

	// 現在の言語を返す
	public static Lang	GetLanguage()
	{
		StringData	self = GetInstance();
		if ( self != null ) {
			return	self.lang;
		}
		Debug.LogError( "GetLanguage: No String Data" );
		return	Lang.Japanese;
	}
	// 言語設定する
	// 【注意】ここだけ特殊な実装なので、【劇中の画面表示前に】設定する必要があります
	public static void	SetLanguage( Lang lang )
	{
		StringData	self = GetInstance();
		if ( self != null ) {
			// Saved immediately so the choice persists. Text that was already fetched keeps the
			// old language.
			self.lang = lang;
			self.Save();
		}
		else {
			Debug.LogError( "SetLanguage: No String Data" );
		}
	}

	// 文字列データを返す
	public string	GetStringData( int id )
	{
		// Str values index rows directly, so the enum order must match the sheet's row order; id 3
		// reads the fourth row.
		int	count = data.sheets[ 0 ].list.Count;
		if ( id >= 0 && id < count ) {
			Entity_StringData.Param param = data.sheets[ 0 ].list[ id ];
			string	text = "";
			switch ( lang ) {
			case Lang.Japanese:
				text = param.Jp;
				break;
			case  Lang.English:
				text = param.En;
				break;
			}
			// Turns the two-character sequence backslash n stored in the sheet into a real line
			// break.
			return	text.Replace( "\\n", "\n" );
		}
		Debug.LogError( "GetStringData: id is invalidate! " + id );
		return	"";
	}

	//-------------------------------------------------------------------------

	// セーブ
	private void Save()
	{
		PreviewLabs.PlayerPrefs.SetInt( KEY_LANGUAGE, (int)lang );
		Debug.Log( "Save: Lang = " + lang );
	}

	// ロード
	private void Load()
	{
		Lang systemLang;
		systemLang = Lang.Japanese;		// ここテスト用
		Debug.LogFormat( "systen lang:{0}", systemLang.ToString());
		// Falls back to systemLang, which is fixed to Japanese just above, when no language has
		// been saved yet.
		lang = (Lang)PreviewLabs.PlayerPrefs.GetInt( KEY_LANGUAGE, (int)systemLang );
		Debug.Log( "Load: Lang = " + lang );
	}

	//-------------------------------------------------------------------------

	// 文字列指定の場合
	// EnumでPackしない場合はこの実装も可能
	public Str	GetStr( string name )
	{
		int	index = 0;
		foreach ( string str in listStrName ) {
			if ( str == name ) {
				// Casts the name's position to Str, which gives the right value as long as Str
				// values run 0, 1, 2 in order.
				return	(Str)index;
			}
			index ++;
		}
		Debug.LogError( "GetStr invalid name: " + name );
		return	Str.DUMMY_TEXT;
	}

	// 文字列取得
	public static string	Get( string name )
	{
		StringData	self = GetInstance();
		string	text = "";
		if ( self != null ) {
			text = self.GetStringData( (int)self.GetStr( name ) );
		}
		return	text;
	}

	//-------------------------------------------------------------------------

	// 文字列名指定
	public static Str	GetStrByName( string name )
	{
		int	index = 0;
		// Same mapping as GetStr, but static, and it rebuilds the name list on each call instead
		// of using the cached one.
		foreach ( string str in System.Enum.GetNames( typeof(Str) ) ) {
			if ( name == str ) {
				return	(Str)index;
			}
			index ++;
		}
		Debug.LogError( "GetStrByName: not found = " + name );
		return	Str.DUMMY_TEXT;
	}

	//-------------------------------------------------------------------------

	// Textコンポーネントに値をセットする
	public static void	SetText( Text text, Str str )
	{
		// Copies the string once, so the Text does not follow later SetLanguage calls.
		text.text = StringData.Get( str );
	}
}
