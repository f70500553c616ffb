/// <summary>What a hit was dealt by (Character.TakeDamage).</summary>
public enum DamageType {
    Axe,
    Bump,
    Burning,
    Electricity,
    Explosion,
    Fire,
    Misc,
    Spike,
    Stick,
    Sword,
}
