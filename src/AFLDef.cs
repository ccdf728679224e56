/// <summary>
/// Three enum tables of numeric ranges for face and body parameters. AFLPartsType numbers the parts
/// from 0, with Num as their count (23). AFLDef gives each part a Min and a Max. Scale, rotation,
/// position and body values also get a Med midpoint. AFLRefDef holds a second set of bounds, which
/// adds parts such as beard, glasses and mole. The values serve as integer bounds, reached by
/// casting members to int.
/// </summary>
public enum AFLPartsType
{
    FacelineType, FacelineColor, HairType, HairColor, EyebrowType, EyebrowScale, EyebrowRotate, EyebrowX, EyebrowY
    , EyeType, EyeScale, EyeRotate, EyeX, EyeY, NoseType, NoseScale, NoseY, MouthType, MouthScale, MouthY, BodyHeight, BodyBuild, AccessoryTypes, Num
};
/// <summary>
/// Many members share a value (0, 5, 10), so ToString or Enum.GetName on such a value can't tell
/// them apart.
/// </summary>
public enum AFLDef
{
    /// <summary>
    /// Max is derived as Min + Num - 1, so 6 faceline types give 0 to 5. The same pattern holds for
    /// hair, eyebrow, eye, nose, mouth and accessory types.
    /// </summary>
    FacelineType_Num = 6, FacelineType_Min = 0, FacelineType_Max = FacelineType_Min + FacelineType_Num - 1,
    FacelineColor_Min = 0, FacelineColor_Max = 7,
    HairType_Num = 32, HairType_Min = 0, HairType_Max = HairType_Min + HairType_Num - 1,
    HairColor_Min = 0, HairColor_Max = 7,
    EyebrowType_Num = 12, EyebrowType_Min = 0, EyebrowType_Max = EyebrowType_Min + EyebrowType_Num - 1,
    /// <summary>
    /// Med is the middle of Min and Max: 5 for the 0-10 ranges, and 63 for the body values, as (0 +
    /// 127) / 2 rounded down.
    /// </summary>
    EyebrowScale_Min = 0, EyebrowScale_Med = 5, EyebrowScale_Max = 10,
    EyebrowRotate_Min = 0, EyebrowRotate_Med = 5, EyebrowRotate_Max = 10,
    EyebrowX_Min = 0, EyebrowX_Med = 5, EyebrowX_Max = 10,
    EyebrowY_Min = 0, EyebrowY_Med = 5, EyebrowY_Max = 10,
    EyeType_Num = 20, EyeType_Min = 0, EyeType_Max = EyeType_Min + EyeType_Num - 1,
    EyeScale_Min = 0, EyeScale_Med = 5, EyeScale_Max = 10,
    EyeRotate_Min = 0, EyeRotate_Med = 5, EyeRotate_Max = 10,
    EyeX_Min = 0, EyeX_Med = 5, EyeX_Max = 10,
    EyeY_Min = 0, EyeY_Med = 5, EyeY_Max = 10,
    NoseType_Num = 14, NoseType_Min = 0, NoseType_Max = NoseType_Min + NoseType_Num - 1,
    NoseScale_Min = 0, NoseScale_Med = 5, NoseScale_Max = 10,
    NoseY_Min = 0, NoseY_Med = 5, NoseY_Max = 10,
    MouthType_Num = 20, MouthType_Min = 0, MouthType_Max = MouthType_Min + MouthType_Num - 1,
    MouthScale_Min = 0, MouthScale_Med = 5, MouthScale_Max = 10,
    MouthY_Min = 0, MouthY_Med = 5, MouthY_Max = 10,
    BodyHeight_Min = 0, BodyHeight_Med = 63, BodyHeight_Max = 127,
    BodyBuild_Min = 0, BodyBuild_Med = 63, BodyBuild_Max = 127,
    AccessoryType_Num = 13, AccessoryType_Min = 0, AccessoryType_Max = AccessoryType_Min + AccessoryType_Num - 1,
    Accessory_Max = 8,
};
public enum AFLRefDef
{
    /// <summary>
    /// Every minimum is 0 except EyebrowY_Min = 3. Some ranges differ from AFLDef's, e.g. hair type
    /// 0-71 against 0-31.
    /// </summary>
    FacelineType_Min = 0, FacelineType_Max = 7,
    FacelineColor_Min = 0, FacelineColor_Max = 5,
    FacelineTex_Min = 0, FacelineTex_Max = 11,
    HairType_Min = 0, HairType_Max = 71,
    HairColor_Min = 0, HairColor_Max = 7,
    HairFlip_Min = 0, HairFlip_Max = 1,
    EyebrowType_Min = 0, EyebrowType_Max = 23,
    EyebrowColor_Min = 0, EyebrowColor_Max = 7,
    EyebrowScale_Min = 0, EyebrowScale_Max = 8,
    EyebrowRotate_Min = 0, EyebrowRotate_Max = 11,
    EyebrowX_Min = 0, EyebrowX_Max = 12,
    EyebrowY_Min = 3, EyebrowY_Max = 18,
    EyeType_Min = 0, EyeType_Max = 47,
    EyeColor_Min = 0, EyeColor_Max = 5,
    EyeScale_Min = 0, EyeScale_Max = 7,
    EyeRotate_Min = 0, EyeRotate_Max = 7,
    EyeX_Min = 0, EyeX_Max = 12,
    EyeY_Min = 0, EyeY_Max = 18,
    NoseType_Min = 0, NoseType_Max = 11,
    NoseScale_Min = 0, NoseScale_Max = 8,
    NoseY_Min = 0, NoseY_Max = 18,
    MouthType_Min = 0, MouthType_Max = 23,
    MouthColor_Min = 0, MouthColor_Max = 2,
    MouthScale_Min = 0, MouthScale_Max = 8,
    MouthY_Min = 0, MouthY_Max = 18,
    BeardType_Min = 0, BeardType_Max = 3,
    BeardColor_Min = 0, BeardColor_Max = 7,
    MustacheType_Min = 0, MustacheType_Max = 3,
    MustacheColor_Min = 0, MustacheColor_Max = 8,
    MustacheY_Min = 0, MustacheY_Max = 16,
    GlassType_Min = 0, GlassType_Max = 8,
    GlassColor_Min = 0, GlassColor_Max = 5,
    GlassScale_Min = 0, GlassScale_Max = 7,
    GlassY_Min = 0, GlassY_Max = 20,
    MoleType_Min = 0, MoleType_Max = 1,
    MoleScale_Min = 0, MoleScale_Max = 8,
    MoleX_Min = 0, MoleX_Max = 16,
    MoleY_Min = 0, MoleY_Max = 30,
    BodyHeight_Min = 0, BodyHeight_Max = 127,
    BodyBuild_Min = 0, BodyBuild_Max = 127,
};
