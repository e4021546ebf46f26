/*
 * Supplies its base class a limit read from settings whenever Max is asked.
 */
namespace MegaScavenger
{
    //The squad of turrets, capped by the turret limit setting.
    public class TurretSquad : AlloySquad
    {
        protected override int Max => ScavPlugin.TurretMax.Value;
    }
}
