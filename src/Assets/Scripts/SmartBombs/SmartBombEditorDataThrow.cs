/// <summary>
/// Adds throw timing bounds, arc height and the after-arrival behaviour to the projectile settings,
/// read in that order after the base fields. The constructor marks the data as a throw bomb.
/// </summary>
public class SmartBombEditorDataThrow : SmartBombEditorDataProjectileBase
{
    public float MinThrowTimerInterval;
    public float MaxThrowTimerInterval;
    public float ArcHeight;
    public SmartBombThrow.ThrowProjectileDeathType ThrowProjectileDeathType;

    public SmartBombEditorDataThrow()
    {
        SmartBombType = SmartBombBase.SmartBombType.eBombThrow;
    }

    protected override void DoLoad(MTools.MBinaryReader reader, int Version)
    {
        base.DoLoad(reader, Version);
        MinThrowTimerInterval = reader.ReadSingle();
        MaxThrowTimerInterval = reader.ReadSingle();
        ArcHeight = reader.ReadSingle();
        ThrowProjectileDeathType = (SmartBombThrow.ThrowProjectileDeathType)reader.ReadInt();
    }
}
