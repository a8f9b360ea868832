/*
 * A permanent effect whose OverrideDeath shows revive text, revives the holder at max HP and
 * returns true.
 */
using UnityEngine;
public class DeathlessEffect : Effect
{
    public override bool isPermanent
    {
        get { return true; }
    }

    public bool OverrideDeath()
    {
        this.applyTo.ShowReviveTextTargetingThis(-1);
        this.applyTo.Revive(this.applyTo.character.maxHP);
        return true;
    }
}
