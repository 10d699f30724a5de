/*
 * Describes one dungeon area node: its kind, an optional event, up to three neighbouring areas and
 * three integer parameters whose meaning depends on the area or event. Neighbours are held both as
 * object references and as integer indices in a four-slot link array. SaveData and Load turn a
 * node into a comma-separated string and back. Load fills only the indices, so RestoreLinkArea
 * must run once all areas are loaded, to turn those indices into references through
 * DungeonAreaManager. A static table maps each area kind to its background name, description text,
 * selectable commands and optional sound effect.
 */
using UnityEngine;

public class DungeonArea
{
	public enum TypeArea
	{
		Start,

		Down,
		Straight,
		Branch,
		Spring,
		DeadEnd,
		Entrance,
		DarkRoom,
		BrightRoom,
		WarpRoom,

		Max,
		BossEntrance,
		AeriesBossEntrance,
	}


	public enum TypeEvent
	{
		None,
		SecretRoute,
		Boss,
		Rope,
		BossEnd,
		RopeEnd,
		Treasure,
		Monster,
		RoomEventEnd,
	}

	public TypeArea Area = TypeArea.Start;
	public TypeEvent Event = TypeEvent.None;

	/// <summary>
	/// Marks this area as a secret route. The index goes into param1, the same field GetSpringType
	/// reads, so one area should not use both.
	/// </summary>
	public void SetSecretRouteIndex( int index )
	{
		Event = TypeEvent.SecretRoute;
		param1 = index;
	}


	public enum TypeSpring
	{
		Recovery,
		Poison,
	}

	public enum Command
	{
		NONE,

		GO,
		CHECK,
		BACK,

		DOWN,

		DRINK,

		REST,

		LEFT,
		RIGHT,

		ENTER,

		LIGHT,

		PULL,
		PULL_IGNORE,

		EVENT_MONSTER,
		EVENT_ROCKFALL,
		EVENT_DAMAGE,

		EVENT_MERCHANT_BUY_ITEM,
		EVENT_MERCHANT_BUY_EQUIP,

		EVENT_HEAL,
		EVENT_HEAL_PAY,
		EVENT_HEAL_NOPAY,

		EVENT_POWERUP,
		EVENT_POWERUP_BUY_LUXURY,
		EVENT_POWERUP_BUY_CHEEP,
		EVENT_POWERUP_CANCEL_LUXURY,
		EVENT_POWERUP_CANCEL,

		EVENT_SWITCH,
		EVENT_CHECK_FLOOR,
		EVENT_DEVIL,
		EVENT_GOD,
		EVENT_TREASURE,

		EVENT_IGNORE,


		EVENT_TREASURE_EX,

		EVENT_TREASURE_UNLOCK,
		EVENT_TREASURE_CANCEL,
		EVENT_TREASURE_BUY_STONE,

		EVENT_ROPE_PULL,
		EVENT_ROPE_IGNORE,

		EVENT_CHASE,
		EVENT_HIDE,

		EVENT_IGNORE_TREASURE_RARE,

		EVENT_TOUCH,
	}


	/// <summary>
	/// Pairs a command with the text shown for choosing it.
	/// </summary>
	public class CmdSet
	{
		public Command command = Command.NONE;
		public Str strSelect = Str.DUMMY_TEXT;

		public CmdSet( Command cmd, Str str )
		{
			command = cmd;
			strSelect = str;
		}
	}


	public class AreaData
	{
		public TypeArea area;
		public string name;
		public Str strDesc;
		public CmdSet[]	cmdSet;
		public SoundManager.SE se;

		public AreaData( TypeArea area, string name, Str str, CmdSet[] cmdSet, SoundManager.SE se = SoundManager.SE.Max )
		{
			this.area = area;
			this.name = name;
			this.strDesc = str;
			this.cmdSet = cmdSet;
			this.se = se;
		}
	}

	/// <summary>
	/// GetAreaData searches this table in order, and the first entry with a matching kind wins.
	/// Each command array has four slots, with unused ones left null. Max, BossEntrance and
	/// AeriesBossEntrance have no entry.
	/// </summary>
	static AreaData[]	listAreaData =
	{
		new AreaData( TypeArea.Start,			"A", Str.DM_DESC_A, 
						new CmdSet[]{ new CmdSet( Command.GO, Str.DM_SELECT_GO),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null } ),
		new AreaData( TypeArea.Straight,		"A", Str.DM_DESC_A,
						new CmdSet[]{ new CmdSet( Command.GO, Str.DM_SELECT_GO),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null } ),
		new AreaData( TypeArea.Down,			"B", Str.DM_DESC_B,
						new CmdSet[]{ new CmdSet( Command.DOWN, Str.DM_SELECT_GO),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null } ),
		new AreaData( TypeArea.Spring,			"C", Str.DM_DESC_C,
						new CmdSet[]{ new CmdSet( Command.DRINK, Str.DM_SELECT_DRINK),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null }, SoundManager.SE.Water ),
		new AreaData( TypeArea.DeadEnd,			"X", Str.DM_DESC_X,
						new CmdSet[]{ new CmdSet( Command.REST, Str.DM_SELECT_REST),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null } ),
		new AreaData( TypeArea.Branch,			"Y", Str.DM_DESC_Y,
						new CmdSet[]{ new CmdSet( Command.LEFT, Str.DM_SELECT_LEFT),
									  new CmdSet( Command.RIGHT, Str.DM_SELECT_RIGHT),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null } ),
		new AreaData( TypeArea.Entrance,		"Za", Str.DM_DESC_Z_ENTRANCE,
						new CmdSet[]{ new CmdSet( Command.ENTER, Str.DM_SELECT_ENTER),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null } ),
		new AreaData( TypeArea.DarkRoom,		"Zc", Str.DM_DESC_Z_DARK,
						new CmdSet[]{ new CmdSet( Command.LIGHT, Str.DM_SELECT_LIGHT),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null } ),
		new AreaData( TypeArea.BrightRoom,		"Zb", Str.DM_DESC_Z_LIGHT,
						new CmdSet[]{ new CmdSet( Command.REST, Str.DM_SELECT_REST), 
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null } ),
		new AreaData( TypeArea.WarpRoom,		"Zb", Str.DM_DESC_Z_WARP,
						new CmdSet[]{ new CmdSet( Command.EVENT_TOUCH, Str.DM_SELECT_TOUCH),
									  new CmdSet( Command.BACK, Str.DM_SELECT_BACK), null, null } ),


	};


	public const int UndefineIndex = -1;
	
	public int Index = UndefineIndex;
	int floor	= 0;
	public int Floor
	{
		get { return floor; }
	}


	int param1;
	int param2;
	int param3;

	DungeonArea backArea;

	DungeonArea forwardOrLeftArea;

	DungeonArea rightArea;

	/// <summary>
	/// Link slots hold neighbour indices, not references: 0 is forward or left, 1 is right and 3 is
	/// back (see GetBackSelectionId). All four start at UndefineIndex.
	/// </summary>
	int[]	listLinkIndex = { UndefineIndex, UndefineIndex, UndefineIndex, UndefineIndex };

	public DungeonArea()
	{
	}


	/// <summary>
	/// The back reference is set directly without SetLinkIndex, so link slot 3 stays UndefineIndex
	/// until SetBackArea is called.
	/// </summary>
	public DungeonArea( int index, int floor, TypeArea area, DungeonArea backArea = null )
	{
		Index = index;
		this.floor = floor;
		Area = area;
		this.backArea = backArea;
	}


	int GetLinkIndex( int id )
	{
		return listLinkIndex[id];
	}

	/// <summary>
	/// A null neighbour is stored as UndefineIndex. An id of -1, which GetBackSelectionId returns
	/// for kinds it does not list, is logged before the array access.
	/// </summary>
	void SetLinkIndex( int id, DungeonArea dungeonArea )
	{
		if( id == -1 ) Debug.LogError( "SetLinkIndex:" + id );
		listLinkIndex[id] = dungeonArea != null ? dungeonArea.Index : UndefineIndex;
	}

	public void SetBackArea( DungeonArea dungeonArea )
	{
		this.backArea = dungeonArea;
		SetLinkIndex( GetBackSelectionId(), dungeonArea );
	}

	public void SetForwardArea( DungeonArea dungeonArea )
	{
		forwardOrLeftArea = dungeonArea;
		SetLinkIndex( 0, dungeonArea );
	}

	public void SetLeftArea( DungeonArea dungeonArea )
	{
		// Forward and left share one field and link slot 0, so setting either one replaces the
		// other.
		SetForwardArea( dungeonArea );
	}

	public void SetRightArea( DungeonArea dungeonArea )
	{
		this.rightArea = dungeonArea;
		SetLinkIndex( 1, dungeonArea );
	}


	public DungeonArea ForwardArea
	{
		get { return forwardOrLeftArea; }
		set { LeftArea = value; }
	}

	public DungeonArea LeftArea
	{
		get { return forwardOrLeftArea; }
		set { SetLeftArea( value ); }
	}

	public DungeonArea RightArea
	{
		get { return rightArea; }
		set { SetRightArea( value ); }
	}

	public DungeonArea BackArea
	{
		get { return backArea; }
		set { SetBackArea( value ); }
	}


	public string Text
	{
		get
		{
			// Field 10 (Index, right-aligned in width 3) and field 9 (floor) come first, so an
			// area with Index 7 on floor 2 starts with "  7 2: ".
			return string.Format( "{10,3} {9}: {0,-10} - Ev:{1,12} - {2,3},{3,3},{4,3},{5,3} - {6,2},{7,2},{8,2}",
				Area, Event,
				LeftArea != null ? LeftArea.Index : UndefineIndex,
				RightArea != null ? RightArea.Index : UndefineIndex,
				BackArea != null ? BackArea.Index : UndefineIndex,
				0, // 未使用
				param1, param2, param3, floor, Index );
		}
	}

	public string SaveData
	{
		get
		{
			// Writes 11 fields in the order Load reads them back: area, event, left, right and
			// back indices, a fixed 0, param1 to param3, floor, Index.
			return string.Format( "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",
				(int)Area, (int)Event,
				LeftArea != null ? LeftArea.Index : UndefineIndex,
				RightArea != null ? RightArea.Index : UndefineIndex,
				BackArea != null ? BackArea.Index : UndefineIndex,
				0, // 未使用
				param1, param2, param3, floor, Index );
		}
	}

	public bool Load( string saveData )
	{
		string[] splitData = saveData.Split( ',' );
		// Eight fields are enough to pass. With fewer than 11 fields, param3, floor or Index keep
		// the values they had before the call, and fields past the eleventh are ignored.
		if( splitData.Length < 8 )
		{
			Debug.LogError( "Load - invalid saveData:" + saveData );
			return false;
		}

		int count = 0;
		foreach( var str in splitData )
		{
			int val = Lib.StringToInt( str );
			switch( count )
			{
				case 0:	Area = (TypeArea)val;					break;
				case 1:	Event = (TypeEvent)val;					break;
				// Saved fields 2 to 5 go into link slots 0 to 3. The back index saved in field 4
				// therefore lands in slot 2, and slot 3 gets the fixed 0.
				case 2:	listLinkIndex[0] = val;					break;
				case 3:	listLinkIndex[1] = val;					break;
				case 4:	listLinkIndex[2] = val;					break;
				case 5:	listLinkIndex[3] = val;					break;
				case 6:	param1 = val;							break;
				case 7: param2 = val;							break;
				case 8: param3 = val;							break;
				case 9:	floor = val;							break;
				case 10: Index = val;							break;
			}
			++count;
		}

		return true;
	}


	/// <summary>
	/// Reads slots 0, 1 and 2, which follow the saved order of left, right and back. Each
	/// assignment runs through its setter, which rewrites slots 0, 1 and 3 from the resolved areas.
	/// </summary>
	public void RestoreLinkArea( DungeonAreaManager dungeonAreaManager )
	{
		LeftArea = dungeonAreaManager.GetArea( listLinkIndex[0] );
		RightArea = dungeonAreaManager.GetArea( listLinkIndex[1] );
		BackArea = dungeonAreaManager.GetArea( listLinkIndex[2] );
	}


	/// <summary>
	/// Every listed kind maps to link slot 3. Only Max reaches the default and returns -1.
	/// </summary>
	public int GetBackSelectionId()
	{
		int id = -1;

		switch( Area )
		{
			case TypeArea.Start:
			case TypeArea.Down:
			case TypeArea.Straight:
			case TypeArea.Spring:
			case TypeArea.DeadEnd:
			case TypeArea.Entrance:
				id = 3;
				break;
			
			case TypeArea.Branch:
				id = 3;
				break;

			case TypeArea.DarkRoom:
			case TypeArea.BossEntrance:
			case TypeArea.AeriesBossEntrance:
				id = 3;
				break;
				
			case TypeArea.BrightRoom:
			case TypeArea.WarpRoom:
				id = 3;
				break;
		}

		return id;
	}


	/// <summary>
	/// Only works for kinds that have an entry in listAreaData, because GetAreaData returns null
	/// otherwise.
	/// </summary>
	public string GetBGName()
	{
		return GetAreaData().name;
	}

	public AreaData GetAreaData()
	{
		foreach( var data in listAreaData )
		{
			if( data.area == Area )
			{
				return data;
			}
		}

		Debug.LogError( "GetAreaData: area data is not defined." );
		return null;
	}


	/// <summary>
	/// Reads the spring kind from param1, which SetSpringType, SetRandomNegativeSpringType and
	/// SetSecretRouteIndex all write.
	/// </summary>
	public TypeSpring GetSpringType()
	{
		return (TypeSpring)param1;
	}

	public void SetSpringType( TypeSpring type )
	{
		param1 = (int)type;
	}

	public void SetRandomNegativeSpringType()
	{
		// The candidate list holds only Poison, so the pick is Poison as long as
		// Lib.GetRandomValue returns a value from 0 to Length-1.
		TypeSpring[] listType =
		{
			TypeSpring.Poison,
		};

		param1 = (int)listType[Lib.GetRandomValue(listType.Length)];
	}
}
