namespace BribeBex.StellarLanes.SharedDLL
{
	#region Module grid types
	/// <summary>
	/// Bit flags for what a grid cell holds or accepts. A chassis cell allows the bits it has, a
	/// module cell needs the bits it has; OpenSpace marks a cell outside a chassis or module body.
	/// </summary>
	public enum enumModuleType
	{
		None = 0,
		CantBeUsed = 0,
		Weapon = 1,
		Engine = 2,
		PowerGen = 4,
		ShieldGen = 8,
		HUD = 16,
		Other = 32,
		Connector = 64,
		OpenSpace = 128,
		All = Weapon | Engine | PowerGen | ShieldGen | HUD | Other
	}

	/// <summary>
	/// Extra grid bits ComplexEntity.CanModuleBePlaced tests on top of enumModuleType.
	/// </summary>
	public enum enumMGridModuleTypeAllowed
	{
		enumNothing = 0,
		enumWarpDrive = 256
	}
	#endregion

	#region Properties
	/// <summary>
	/// Properties an entity totals over its chassis and modules; LastItem is their count.
	/// Special traits name these by value: the first three are the Special Traits table's rows 0, 1, 2.
	/// </summary>
	public enum enumEntProperties
	{
		SpecialTraits_PowerTap = 0,
		SpecialTraits_SelfRepair,
		SpecialTraits_Wpn_RechargeRate_Prcnt,
		Energy_Available,
		Energy_CurrentStorage,
		Energy_MaxStorage,
		Energy_Produced,
		HUD_HPDetail,
		Movement_AngularThrust,
		Movement_EtherialAngularDrag,
		Movement_EtherialLinearDrag,
		Movement_LinearThrust,
		Movement_LinearThrust_Max,
		Shield_Current,
		Shield_Max,
		Structure_Current,
		Structure_FixedDamageRedux,
		Structure_Mass,
		Structure_Max,
		Structure_PercentDamageRedux,
		Weapon_SecondsToRecharge,
		LastItem
	}

	/// <summary>
	/// HUD levels as GenericModule names them (1 Name ... 5 HP/Shield/Energy Bar).
	/// </summary>
	public enum enumHUDDetail
	{
		Name = 1,
		HP3ColorIndicator = 2,
		HPBar1_2PlusName = 3,
		HPBar4PlusShieldDisplay = 4,
		HPBar5PlusEnergyDisplay = 5
	}
	#endregion

	#region Items
	/// <summary>
	/// Item tier; Normal, Advanced and Expert are the per-level column indexes 0, 1, 2.
	/// </summary>
	public enum enumItemLevel
	{
		Normal = 0,
		Advanced = 1,
		Expert = 2,
		Novice = 3
	}

	/// <summary>
	/// Loot rarity; the loot roll calls a Normal item Routine.
	/// </summary>
	public enum enumItemClass
	{
		Normal = 0,
		Routine = 0,
		Charged,
		SuperCharged,
		Legacy
	}
	#endregion

	#region Entities and screens
	public enum enumEntityType
	{
		None = 0,
		Ship,
		Monster,
		Projectile,
		Loot,
		Astrological,
		Portal,
		Effect
	}

	public enum enumRenderType
	{
		Default = 0,
		Terrain,
		Underside,
		Modules,
		Topside,
		AboveShip,
		HUD
	}

	public enum enumGameScreen
	{
		InSpace = 0,
		Editor,
		CharSheet
	}

	/// <summary>
	/// Editor pages in the order of their tabs (Session turns a tab index into its page); Unassigned is no tab.
	/// </summary>
	public enum enumEditorObject
	{
		Chassis = 0,
		Modules,
		Skins,
		Unassigned
	}
	#endregion

	#region Serial slots
	/// <summary>
	/// DSSerialize slots of Entity; each field has its own.
	/// </summary>
	public enum enumEntSerialOrder
	{
		Location = 0,
		PKey,
		TotalElapsedTime,
		IsDead,
		Base,
		OwnerSocketID,
		RecoilAfterCollision,
		CollidesWithOtherEntitys,
		EXP,
		EntityType,
		CanPickUpItems,
		IsWaveEntity
	}

	/// <summary>
	/// DSSerialize slots of Structure.
	/// </summary>
	public enum enumStrucSerialOrder
	{
		StructurePoints = 0,
		MaxStructurePoints,
		PercentDamageRedux,
		FixedDamageRedux,
		Mass
	}

	/// <summary>
	/// DSSerialize slots of Zone.
	/// </summary>
	public enum enumZone
	{
		PKey = 0,
		Entitys,
		X,
		Y,
		Name
	}

	/// <summary>
	/// Indexes into GenericModule's on/off array (four parts).
	/// </summary>
	public enum enumModulesPropertyArrayParts
	{
		Forward = 0,
		Breaks,
		RotationLeft,
		RotationRight
	}
	#endregion
}
