
/// <summary>
/// Sorts EquipmentItemType values into weapon, armor and shield groups, and splits weapons into
/// slash and crush kinds. Each method is a switch where the listed cases return true and every
/// other value falls through to false. A new enum value therefore belongs to no group until it is
/// added to the cases.
/// </summary>
internal static class EquipmentItemTypeExtensions
{
    public static bool IsWeapon(this EquipmentItemType type)
    {
        switch (type)
        {
            case EquipmentItemType.Sword:
            case EquipmentItemType.Greatsword:
            case EquipmentItemType.Knife:
            case EquipmentItemType.Rod:
            case EquipmentItemType.Staff:
            case EquipmentItemType.Wand:
            case EquipmentItemType.Mace:
            case EquipmentItemType.Scepter:
            case EquipmentItemType.Spear:
                return true;
        }

        return false;
    }

    public static bool IsArmor(this EquipmentItemType type)
    {
        switch (type)
        {
            case EquipmentItemType.Armor:
            case EquipmentItemType.Robe:
            case EquipmentItemType.Gown:
            case EquipmentItemType.Cloak:
                return true;
        }

        return false;
    }

    public static bool IsShield(this EquipmentItemType type)
    {
        switch (type)
        {
            case EquipmentItemType.Shield:
            // Gauntlets count as a shield. They also appear in GetShieldTypeList and in the
            // Protector category of EquipmentItemData.
            case EquipmentItemType.Gauntlets:
                return true;
        }

        return false;
    }

    public static bool IsSlashWeapon(this EquipmentItemType type)
    {
        switch (type)
        {
            case EquipmentItemType.Sword:
            case EquipmentItemType.Greatsword:
            case EquipmentItemType.Knife:
                // The three slash cases and the six crush cases below cover the nine IsWeapon
                // cases exactly once. So each weapon is either slash or crush, never both.
                return true;
        }

        return false;
    }

    public static bool IsCrushWeapon(this EquipmentItemType type)
    {
        switch (type)
        {
            case EquipmentItemType.Rod:
            case EquipmentItemType.Staff:
            case EquipmentItemType.Wand:
            case EquipmentItemType.Mace:
            case EquipmentItemType.Scepter:
            case EquipmentItemType.Spear:
                return true;
        }

        return false;
    }
}
