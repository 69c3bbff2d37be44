/// <summary>
/// Hero careers in blocks of 7 per class: base class, then level one at 1 and 4, each followed by
/// its two level-two specs (2, 3 and 5, 6). Also the index into the spec database.
/// </summary>
public enum PlayerSpec
{
    Warrior, Berserker, FrenzyLord, BloodmarchChampion, Guardian, Warmaster, Spartan,
    Ranger, Hunter, Deadeye, Beastmaster, Rogue, VenomMaster, Assassin,
    Mage, Elementalist, ArcaneFusionMage, Spellblade, Warlock, Necromancer, Lich,
}
