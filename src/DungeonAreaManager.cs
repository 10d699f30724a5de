/*
 * Builds, stores and reloads the area graph of one dungeon at a time, and tracks a single marker
 * area on it. Generate either reuses a saved layout (story mode, through Load) or builds each
 * floor with GenerateFloor. GenerateFloor lays a main route with MakeRoute, hangs dead-end
 * branches off Straight areas and gives the branch ends their types. Generate then chains each
 * floor's Down area to the next floor's Start. Save joins every area's SaveData under a
 * per-dungeon key and stores the marker index beside it, and Load reverses this. Many methods
 * dereference dungeonData, so Load or Generate must set it first.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class DungeonAreaManager {

	public enum MarkerType {
		None,
		This,
		Forward,
		Back,
		Left,
		Right,
	}

	/// <summary>
	/// {0:00} pads the dungeon id to two digits, so id 7 gives "DungeonAreaManager.listArea.07"
	/// before SettingData.GetKey is applied; each dungeon keeps its own layout and marker.
	/// </summary>
	const string KEY_LIST_AREA = "DungeonAreaManager.listArea.{0:00}";
	const string KEY_MARKER_INDEX = "DungeonAreaManager.markarIndex.{0:00}";

	/// <summary>
	/// Save joins area records with this character and Load splits on it, so an area's SaveData
	/// must not contain it.
	/// </summary>
	const char SEPARATOR = '|';


	// ラスダン
	public const int LAST_DUNGON_ID = 13;

	/// <summary>
	/// Holds every area of every floor of the current dungeon; Load and Generate refill it, and
	/// lookups by Index search it linearly.
	/// </summary>
	List< DungeonArea > listDungeonArea = new List< DungeonArea >();
	int markerIndex = -1;	// エリア確定前の-1判定に利用する

	Entity_DungeonData.Param dungeonData;
	PlayerData playerData;

	/// <summary>
	/// Next Index handed out by GetCurrentIndex; it is reset once per Generate, not per floor, so
	/// indexes are unique across the whole dungeon.
	/// </summary>
	int currentIndex;

	static DungeonAreaManager instance;

	public static DungeonAreaManager GetInstance() {
		if ( instance == null ) {
			instance = new DungeonAreaManager();
		}
		return instance;
	}
	
	public DungeonAreaManager() {
		playerData = PlayerData.GetInstance();
		dungeonData = null;
	}

	public Entity_DungeonData.Param Dungeon { get { return dungeonData; } }
	public List < DungeonArea > ListDungeonArea { get { return listDungeonArea; } }

	static string GetKey( string key, int dungeonId ) {
		return SettingData.GetKey( string.Format( key, dungeonId ) );
	}

	/// <summary>
	/// Returns without writing when no dungeon is set. Areas are written in list order, and the
	/// marker is written as well, so a later Load restores both.
	/// </summary>
	public void Save() {
		var setString = "";

		if ( dungeonData == null) {
			return;
		}

		foreach ( DungeonArea area in listDungeonArea ) {
			if ( setString.Length > 0 ) {
				setString += SEPARATOR;
			}
			setString += area.SaveData;
		}
		PlayerPrefs.SetString( GetKey( KEY_LIST_AREA, dungeonData.Id ), setString );
		SaveMarkerIndex( markerIndex );
	}

	/// <summary>
	/// Sets the in-memory marker and persists it at once; dungeonData must be set, since its Id
	/// forms the key.
	/// </summary>
	public void SaveMarkerIndex( int index ) {
		markerIndex = index;

		PlayerPrefs.SetInt( GetKey( KEY_MARKER_INDEX, dungeonData.Id ), index );

	}
    //
    // Reset Dungeon
    //
    public static void ResetDungeon(int dungeonId)
    {
        // Emptying the stored layout makes a later Load return false, so Generate builds a new
        // layout; the marker goes back to its unset value -1.
        PlayerPrefs.SetString(GetKey(KEY_LIST_AREA, dungeonId), "");
        PlayerPrefs.SetInt(GetKey(KEY_MARKER_INDEX, dungeonId), -1);
    }


    public void LoadMarkerIndex() {
		// Falls back to -1 when nothing was stored.
		markerIndex = PlayerPrefs.GetInt( GetKey( KEY_MARKER_INDEX, dungeonData.Id ), -1 ); 
	}

	/// <summary>
	/// Returns false for an unknown id, an empty stored layout, or any record that DungeonArea.Load
	/// rejects; records read before a failing one stay in the list.
	/// </summary>
	public bool Load( int dungeonId ) {
		this.markerIndex = -1;

		listDungeonArea.Clear();

		dungeonData = DungeonData.GetInstance().GetData( dungeonId );

		if ( dungeonData == null) {
			return false;
		}

		string loadString = PlayerPrefs.GetString( GetKey( KEY_LIST_AREA, dungeonId ), "" );
		if ( loadString.Length == 0 ) {
			return false;
		}

		string[] loadArray = loadString.Split( SEPARATOR );
		foreach ( string data in loadArray ) {
			DungeonArea area = new DungeonArea();
			if ( !area.Load( data ) ) {
				return false;
			}
			listDungeonArea.Add( area );
		}

		// Links are restored in a second pass, once the whole list is filled, not while records
		// are still being read.
		foreach ( DungeonArea area in ListDungeonArea ) {
			area.RestoreLinkArea( this );
		}

		LoadMarkerIndex();

		return true;
	}

	/// <summary>
	/// In story mode a saved layout is reused, and isRestoreLoad skips ResetDungeonEvent so event
	/// states stay as saved. Outside story mode a new layout is always built.
	/// </summary>
	public void Generate( int dungeonId, bool isRestoreLoad = false ) {
		dungeonData = DungeonData.GetInstance().GetData( dungeonId );

		if ( dungeonData == null) {
			return;
		}

		if ( SettingData.IsStoryMode && Load( dungeonId ) ) {
			Debug.Log( "Dungeon Data is Exist :" + dungeonId);

			if ( !isRestoreLoad ) {
				ResetDungeonEvent();
			}
			return;
		}

		// A failed Load may have left a partial list, and another dungeon's marker.
		listDungeonArea.Clear();
		markerIndex = -1;

		// Indexes restart at 0 for the new layout.
		InitCurrentIndex();

		int floorMax = dungeonData.MaxFloor;

		DungeonArea upArea = null;	// 下った時に現れる場所
		for ( int floor = 0; floor < floorMax; ++floor ) {
			var floorAreaList = new List< DungeonArea >();
			GenerateFloor( floor, floorAreaList );

			// upArea is the Down area of the last floor that had one. Its ForwardArea becomes this
			// floor's first Start area, and that Start's BackArea points back, which lets
			// GetMarkerIcon's BackArea walk cross floors.
			if ( upArea != null ) {
				var startArea = GetArea( floorAreaList, DungeonArea.TypeArea.Start );
				ConnectFloor( upArea, startArea );	// 下った時に現れるエリアを設定
			}

			// 下り階段のエリアを取得
			var downArea = GetArea( floorAreaList, DungeonArea.TypeArea.Down );
			if ( downArea != null ) {
				upArea = downArea;
			}

			// エリア配列に追加
			listDungeonArea.AddRange( floorAreaList );
		}

		// Runs on a fresh layout too, so boss entrance rooms are already turned into DarkRoom
		// before the first Save.
		ResetDungeonEvent();
		Save();

		PutLog();
	}

	// 上と下の階を繋ぐ
	void ConnectFloor( DungeonArea current, DungeonArea next ) {
		current.ForwardArea = next;
		next.BackArea = current;
	}

	public void GenerateFloor( int floor, List<DungeonArea> listDungeonArea ) {
		Entity_DungeonAreaTable.Param areaData = DungeonAreaTable.GetInstance().GetData( dungeonData.Id, floor );

		// 全部屋の数
		int AreaNum  = GetRandomPlusValue( areaData.MaxArea, areaData.PlusMinus, 3, -1 );
		// Kept between 1 and AreaNum/2; since AreaNum is at least 3, that bound is at least 1, so
		// the division by DeadEndNum below never divides by zero.
		int DeadEndNum = GetRandomPlusValue( areaData.MaxDeadEnd, areaData.PlusMinus, 1, AreaNum / 2 );

		// Main route length: AreaNum over a random divisor, plus or minus 2, kept within 1 to
		// AreaNum.
		int routeLength = GetRandomPlusValue( AreaNum / ( Lib.GetRandomValue( 2 ) + 2 ), 2, 1, AreaNum );
		if ( DeadEndNum == 1 ) {
			// 行き止まりが１つなら、全部一本道
			routeLength = AreaNum;
		}
		MakeRoute( listDungeonArea, routeLength, floor );

		// 一番下の時にはゴールエリアを追加
		if ( IsMaxFloor( floor ) ) {
			AddGoalArea( listDungeonArea, floor );
		}
		// 残りの部屋を、残りの行き止まり用に分割（１まわりはする）
		int remainAreaNum = AreaNum - routeLength;
		// Example: AreaNum 10, routeLength 4 and DeadEndNum 3 leave 6 areas, 2 per branch;
		// branches might take 3 and 1, and the last branch takes the remaining 2.
		int remainPerLoop = remainAreaNum / DeadEndNum;

		// 各行き止まりに、経路を生成
		var deadEndRouteList = new List< List< DungeonArea > >();
		var terminalAreaList = new List< DungeonArea >();
		// With no areas left over, the main route's own end is the only terminal and becomes Down
		// below; on the last floor that end is the goal instead.
		if ( remainAreaNum == 0 && !IsMaxFloor( floor ) ) {
			// 一本道なら、その行き止まりを下り階段にする
			terminalAreaList.Add( listDungeonArea[ listDungeonArea.Count - 1 ] );
		}
		for ( int loop = 0; loop < DeadEndNum; ++loop ) {
			if ( remainAreaNum == 0 ) {
				break;
			}
			var deadEnd = new List< DungeonArea >();

			// Each branch gets remainPerLoop plus or minus 1 areas, at least 1; the check below
			// caps it at what is left and gives the last branch all of it.
			int length = GetRandomPlusValue( remainPerLoop, 1, 1, -1 );	// 生成する部屋の数
			if ( ( length > remainAreaNum ) || ( ( loop + 1 ) == DeadEndNum ) ){
				length = remainAreaNum;
			}
			MakeRoute( deadEnd, length, floor );
			deadEndRouteList.Add( deadEnd );
			terminalAreaList.Add( deadEnd[ deadEnd.Count - 1 ] );

			remainAreaNum -= length;
		}

		// 出来た行き止まりの部屋を、本筋にランダムで接続
		var listAll = new List< DungeonArea >( listDungeonArea );
		foreach ( List< DungeonArea > branchRoute in deadEndRouteList ) {
			DungeonArea rootArea = GetRandomStraightArea( listAll );
			if ( rootArea != null ) {
				ConnectRouteBranch( rootArea, branchRoute[ 0 ] );
				listAll.AddRange( branchRoute );
			}
		}

		// 行き止まりの種類を設定
		bool upF = true;
		bool springF = false;
		var areaTypeAll = new DungeonArea.TypeArea[]{ 
			DungeonArea.TypeArea.Spring, 
			DungeonArea.TypeArea.Entrance,
			DungeonArea.TypeArea.DeadEnd,
		};
		var areaTypeNoSpring = new DungeonArea.TypeArea[]{ 
			DungeonArea.TypeArea.Entrance,
			DungeonArea.TypeArea.DeadEnd,
		};

		var typeList = areaData.IsExistSpring ? areaTypeAll : areaTypeNoSpring;

		var fieldData = DungeonEvent.GetInstance().GetData( dungeonData.Id, floor );

		// The first terminal becomes Down on every floor but the last, with a Boss event when the
		// floor's event data names a boss. When the floor has springs, the first other terminal is
		// forced to Spring with Recovery. Later terminals draw a random type, and any later Spring
		// gets a negative spring type.
		foreach ( DungeonArea area in terminalAreaList ) {
			if ( upF && !IsMaxFloor( floor ) ) {
				area.Area = DungeonArea.TypeArea.Down;
				upF = false;

				if ( fieldData.MonsterIdBoss >= 0 ) {
					area.Event = DungeonArea.TypeEvent.Boss;
				}

				continue;
			}

			var areaType = typeList[ Lib.GetRandomValue( typeList.Length ) ];

			if ( !springF && areaData.IsExistSpring ) {
				areaType = DungeonArea.TypeArea.Spring;
			}

			area.Area = areaType;
			switch ( areaType ) {
			case DungeonArea.TypeArea.Entrance:
				// The new DarkRoom goes into listAll only, so it lands after the other areas in
				// the floor list.
				var darkRoom = new DungeonArea( GetCurrentIndex(), floor, DungeonArea.TypeArea.DarkRoom );
				darkRoom.BackArea = area;
				area.ForwardArea = darkRoom;
				listAll.Add( darkRoom );
				break;
			case DungeonArea.TypeArea.DeadEnd:
				if (Probability.DetectFromPercent(fieldData.Rope))
				{
					area.Event = DungeonArea.TypeEvent.Rope;
				}
				break;
			case DungeonArea.TypeArea.Spring:
				if ( !springF ) {
					area.SetSpringType( DungeonArea.TypeSpring.Recovery );
					springF = true;
				}
				else {
					area.SetRandomNegativeSpringType();
				}
				break;
			}
		}

		// DungeonAreaList作り直し
		listDungeonArea.Clear();
		listDungeonArea.AddRange( listAll );
	}

	bool IsMaxFloor( int floor ) {
		return ( floor + 1 ) == dungeonData.MaxFloor;
	}

	/// <summary>
	/// Half the time the old forward way moves to RightArea and the branch goes left; otherwise the
	/// branch goes right. GetMarkerIcon reads LeftArea to tell the two apart.
	/// </summary>
	void ConnectRouteBranch( DungeonArea root, DungeonArea branch ) {
		root.Area = DungeonArea.TypeArea.Branch;

		if ( Lib.IsHitPercent( 50 ) ) {
			// 前方に道を進む
			root.RightArea = root.ForwardArea;
			root.LeftArea = branch;
		}
		else {
			root.RightArea = branch;
		}

		// 分かれて行きどまった部屋とリンク
		branch.BackArea = root;

		// MakeRoute made a branch's first area Start. A one-area branch is DeadEnd instead,
		// because the last-index check there comes first, and it keeps that type.
		if ( branch.Area == DungeonArea.TypeArea.Start ) {
			branch.Area = DungeonArea.TypeArea.Straight;
		}
	}

	DungeonArea GetRandomStraightArea( List< DungeonArea > listAll ) {
		var list = new List< DungeonArea >();

		foreach ( DungeonArea area in listAll ) {
			if ( area.Area == DungeonArea.TypeArea.Straight ) {
				list.Add( area );
			}
		}

		if( list.Count > 0 ) {
			return list[ Lib.GetRandomValue( list.Count ) ];
		}

		return null;
	}

	/// <summary>
	/// Appends a chain of length areas linked both ways: Start, then Straight, then a final
	/// DeadEnd. A length of 1 yields one DeadEnd, and 0 adds nothing.
	/// </summary>
	void MakeRoute( List<DungeonArea> list, int length, int floor ) {
		DungeonArea oldArea = null;

		for ( int i = 0; i < length; ++i ) {
			DungeonArea.TypeArea type = DungeonArea.TypeArea.Straight;

			if ( i == (length - 1) ) {
				// 行き止まりの場合
				type = DungeonArea.TypeArea.DeadEnd;
			}
			else if ( i == 0 ) {
				// 始まりの場合
				type = DungeonArea.TypeArea.Start;
			}

			var newArea = new DungeonArea( GetCurrentIndex(), floor, type );
			list.Add( newArea );

			// 前後エリアを設定
			newArea.SetBackArea( oldArea );
			if ( oldArea != null ) {
				oldArea.SetForwardArea( newArea );
			}
			oldArea = newArea;
		}
	}

	void InitCurrentIndex() {
		this.currentIndex = 0;
	}

	int GetCurrentIndex() {
		int currentIndex = this.currentIndex;
		++this.currentIndex;

		return currentIndex;
	}

	public void PutLog() {
	}

	/// <summary>
	/// Adds a random offset in -random..random (Random.Range's int upper bound is exclusive, hence
	/// +1), then clamps to min..max, where max -1 means no upper bound. Example: value 5, random 2,
	/// min 3 gives 3 to 7.
	/// </summary>
	int GetRandomPlusValue( int value, int random = 1, int min = 1, int max = -1 ) {

		value += Random.Range( -random, random + 1);

		return Mathf.Clamp( value, min, max == -1 ? value : max );
	}

	/// <summary>
	/// Returns the first area of that type in list order, or null.
	/// </summary>
	DungeonArea GetArea( List< DungeonArea > list, DungeonArea.TypeArea area ) {
		foreach ( DungeonArea a in list ) {
			if ( a.Area == area ) {
				return a;
			}
		}
		return null;
	}

	/// <summary>
	/// The main route's end becomes an Entrance, and a boss entrance room with a Boss event is
	/// linked beyond it; LAST_DUNGON_ID selects the Aeries variant.
	/// </summary>
	void AddGoalArea( List< DungeonArea > list, int floor ) {
		if ( list == null || list.Count < 1 ) {
			return;
		}

		var lastArea = list[ list.Count - 1 ];
		lastArea.Area = DungeonArea.TypeArea.Entrance;

		var areaType = this.dungeonData.Id == LAST_DUNGON_ID ? 
			DungeonArea.TypeArea.AeriesBossEntrance : DungeonArea.TypeArea.BossEntrance;

		var beforeBossRoom = new DungeonArea( GetCurrentIndex(), floor, areaType );
		beforeBossRoom.BackArea = lastArea;
		lastArea.ForwardArea = beforeBossRoom;
		list.Add( beforeBossRoom );		

		beforeBossRoom.Event = DungeonArea.TypeEvent.Boss;
	}

	public DungeonArea GetArea( int index ) {
		foreach ( DungeonArea area in ListDungeonArea ) {
			if( area.Index == index ) {
				return area;
			}
		}
		return null;
	}

	public bool IsLastDungeon() {

		if ( !SettingData.IsStoryMode ) {
			return false;
		}

		// Compares against a fixed id of its own, not LAST_DUNGON_ID.
		return ( dungeonData.Id == 6 );
	}

	// イベント状態を最初に戻す
	public void ResetDungeonEvent() {
		foreach( var area in ListDungeonArea ) {
			// Boss entrance rooms turn into DarkRoom. One with no event gets RoomEventEnd, which
			// the next switch at once rolls into RopeEnd or None.
			switch ( area.Area ) {
			case DungeonArea.TypeArea.BossEntrance: 
			case DungeonArea.TypeArea.AeriesBossEntrance:
				area.Area = DungeonArea.TypeArea.DarkRoom;
				area.Event = area.Event == DungeonArea.TypeEvent.None ? DungeonArea.TypeEvent.RoomEventEnd : area.Event;
				break;
			}

			switch ( area.Event ) {
			// A used rope comes back. A finished room event becomes RopeEnd 30% of the time,
			// otherwise None. BossEnd stays, so a beaten boss does not return.
			case DungeonArea.TypeEvent.RopeEnd: area.Event = DungeonArea.TypeEvent.Rope; break;
			case DungeonArea.TypeEvent.RoomEventEnd: area.Event = Probability.DetectFromPercent( 30 ) ? DungeonArea.TypeEvent.RopeEnd : DungeonArea.TypeEvent.None; break;
			case DungeonArea.TypeEvent.BossEnd: break;
			}

			// On the last floor of the last dungeon every DarkRoom, including the converted boss
			// room, becomes BrightRoom.
			if ( dungeonData.Id == DungeonAreaManager.LAST_DUNGON_ID ) {
				if ( dungeonData.MaxFloor == area.Floor + 1 ) {
					// 最終フロアの再設定
					if (
						area.Area == DungeonArea.TypeArea.DarkRoom
					) {
						area.Area = DungeonArea.TypeArea.BrightRoom;
					}
				}
			}
		}
	}
	
	public DungeonArea GetDungeonArea( int index ) {
		foreach ( DungeonArea area in ListDungeonArea ) {
			if ( area.Index == index ) {
				return area;
			}
		}

		return null;
	}

	/// <summary>
	/// Walks BackArea links from the marker area toward the start. If the walk meets the current
	/// area, the marker lies ahead: Left or Right when current is a Branch, by whether the area on
	/// the path is its LeftArea, and Forward otherwise. If the walk runs out, the marker is not
	/// ahead and the result is Back.
	/// </summary>
	public MarkerType GetMarkerIcon( int currentIndex ) {
		if ( markerIndex == -1 ) {
			return MarkerType.None;
		}

		if ( currentIndex == markerIndex ) {
			return MarkerType.This;
		}

		DungeonArea current = GetDungeonArea( currentIndex );

		for ( DungeonArea mIndexArea = GetDungeonArea( markerIndex ); mIndexArea != null; ){
			DungeonArea back = mIndexArea.BackArea;

			if ( back == current) {
				if ( back.Area == DungeonArea.TypeArea.Branch ) {
					if ( back.LeftArea == mIndexArea ) {
						return MarkerType.Left;
					}
					else {
						return MarkerType.Right;
					}
				}
				else {
					return MarkerType.Forward;
				}
			}

			mIndexArea = back;
		}

		return MarkerType.Back;
	}

	/// <summary>
	/// Marks the first area in list order on the floor that holds a Boss event (last floor) or is
	/// the Down area (other floors). Logs an error and returns false when no area matches.
	/// </summary>
	public bool SetMarkerFrontOfGoalArea( int currentFloor ) {
		foreach ( DungeonArea area in ListDungeonArea ) {
			if ( area.Floor == currentFloor ) {
				bool isMarker = false;

				if ( dungeonData.MaxFloor == ( currentFloor + 1 ) ) {
					if ( area.Event == DungeonArea.TypeEvent.Boss ) {
						isMarker = true;
					}
				}
				else if ( area.Area == DungeonArea.TypeArea.Down ) {
					isMarker = true;
				}
				
				if ( isMarker ) {
					SaveMarkerIndex( area.Index );
					return true;
				}
			}
		}

		Debug.LogError( "SetMarkerFrontOfGoalArea: failed!" );

		return false;
	}
}
