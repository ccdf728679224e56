/*
 * Drives the avatar editing screen: it owns a tab menu, three editing panels (face parts, body,
 * accessories) and a 3D avatar model, and each frame turns button presses into changes to the
 * model's face data. Update first runs ProcOperate, which handles at most one decided button,
 * writes the edited AFLFaceData back through model_.SetFaceData and then refreshes which buttons
 * are enabled or shown pressed. It then pushes the scene-wide display and operate flags to each
 * panel, with only the panel matching editMode_ shown and operable, and finally places the model
 * for the current screen resolution. Init must run before Update, because ProcOperate uses menu_,
 * face_, body_, acce_ and model_ without null checks, and Term releases them in reverse order. New
 * avatars start from a carried-over face string or from a built-in JSON preset chosen by gender,
 * while re-edits start from the player's saved face data.
 */
namespace Pelrania
{
    /// <summary>
    /// Each instance is bound to the one PlayerData given to its constructor and builds its panels
    /// and model only in Init, so a scene can be constructed early and initialised later.
    /// </summary>
    public class AvatarEditScene
    {
        /// <summary>
        /// Player being edited: its Gender picks the preset table, its FaceData receives parsed
        /// presets and seeds the model on re-edit, and its job drives equipment. SetDefaultFaceData
        /// and ApplyPlayerJobToAvatarEquipment do nothing while this is null.
        /// </summary>
        private PlayerData player_;
        /// <summary>
        /// Set only by Init; true means the player's saved face data is loaded instead of a preset,
        /// and the RETURN button ends the sequence instead of going back to the profile step.
        /// </summary>
        private bool isReedit_;
        /// <summary>
        /// Tab bar whose MODE_ buttons switch between the six face-part tabs, the body tab and the
        /// accessory tab; it stays shown and operable on every tab.
        /// </summary>
        private AvatarEditMenu menu_;
        /// <summary>
        /// Position of the chosen face part in the face panel's list, stored as page *
        /// kFacePartsSelectColumnNum + slot, so 19 means page 2, slot 3. It is rebuilt from the
        /// face data whenever a face tab opens and is used to disable the button of the part
        /// already chosen.
        /// </summary>
        private int faceSelect_;
        /// <summary>
        /// List position of the last toggled accessory, in the same page * 8 + slot layout; it is
        /// only read when the accessory tab opens, to show the page last used, and starts at 0.
        /// </summary>
        private int acceSelect_;
        /// <summary>
        /// Face-part panel with select, color, position/scale/rotate/width and page buttons; which
        /// face data field its buttons change depends on its current MODE.
        /// </summary>
        private AvatarEditFace face_;
        /// <summary>
        /// Body panel whose height and build levels are copied into the face data every frame by
        /// PreserveAvatarBodyProp.
        /// </summary>
        private AvatarEditBody body_;
        private AvatarEditAccessory acce_;
        /// <summary>
        /// Model that holds the working AFLFaceData; every edit reads it with GetFaceData, changes
        /// it and hands it back with SetFaceData so the model shows the change.
        /// </summary>
        private AvatarModel model_;
        /// <summary>
        /// Scene-wide display flag; Update reapplies it to the panels every frame and SetupDisp to
        /// the model, so setting it once keeps everything in step.
        /// </summary>
        private bool isDisp_;
        /// <summary>
        /// Scene-wide input flag, reapplied every frame like isDisp_; the face, body and accessory
        /// panels only receive it on their own tab.
        /// </summary>
        private bool isOperate_;
        /// <summary>
        /// Chooses which of the three panels is shown and operable; it is Face (value 0) before
        /// Init and is then set only by the ChangeTo methods.
        /// </summary>
        private EditMode editMode_;

        //-----------------------------------------------------------------------
        // コンストラクタ
        //-----------------------------------------------------------------------
        public AvatarEditScene(PlayerData player)
        {
            // Only the player is stored here; the panels and the model stay null until Init, which
            // is the state the null checks in Update, SetDisp, SetOperate, SetUIEnable and Term
            // look for.
            player_ = player;
            isReedit_ = false;
            menu_ = null;
            face_ = null;
            body_ = null;
            acce_ = null;
            model_ = null;
        }

        //-----------------------------------------------------------------------
        // 部位パーツの設定にモデルのフェイスデータを使う
        //-----------------------------------------------------------------------
        private static string[] maleFaceDefault_ =
        {
            "{\"face\":\"face_square_02\",\"faceColor\":6,\"hairFront\":\"hair_24_front\",\"hairBack\":\"hair_24_back\",\"hairColor\":3,\"eyebrow\":\"eyeblow_003\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":4,\"eyebrowY\":4,\"eye\":\"eye_016\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_005\",\"noseScale\":2,\"noseY\":3,\"mouth\":\"mouth_010\",\"mouthScale\":6,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"scar002\",\"accessory_2\":\"hige002\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":5,\"hairFront\":\"hair_00_front\",\"hairBack\":\"hair_00_back\",\"hairColor\":4,\"eyebrow\":\"eyeblow_011\",\"eyebrowScale\":3,\"eyebrowRotate\":4,\"eyebrowX\":4,\"eyebrowY\":4,\"eye\":\"eye_016\",\"eyeScale\":4,\"eyeRotate\":3,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_007\",\"noseScale\":3,\"noseY\":3,\"mouth\":\"mouth_004\",\"mouthScale\":7,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"tatto001\",\"accessory_2\":\"ear002\"}",
            "{\"face\":\"face_round_01\",\"faceColor\":0,\"hairFront\":\"hair_20_front\",\"hairBack\":\"hair_20_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_001\",\"eyebrowScale\":5,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":4,\"eye\":\"eye_006\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":5,\"eyeY\":5,\"nose\":\"nose_001\",\"noseScale\":3,\"noseY\":5,\"mouth\":\"mouth_001\",\"mouthScale\":7,\"mouthY\":7,\"bodyHeight\":63,\"bodyBuild\":63}",
            "{\"face\":\"face_square_02\",\"faceColor\":2,\"hairFront\":\"hair_11_front\",\"hairBack\":\"hair_11_back\",\"hairColor\":6,\"eyebrow\":\"eyeblow_007\",\"eyebrowScale\":4,\"eyebrowRotate\":4,\"eyebrowX\":3,\"eyebrowY\":4,\"eye\":\"eye_018\",\"eyeScale\":5,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_007\",\"noseScale\":4,\"noseY\":4,\"mouth\":\"mouth_015\",\"mouthScale\":6,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63}",
            "{\"face\":\"face_oval_01\",\"faceColor\":0,\"hairFront\":\"hair_00_front\",\"hairBack\":\"hair_00_back\",\"hairColor\":6,\"eyebrow\":\"eyeblow_009\",\"eyebrowScale\":4,\"eyebrowRotate\":4,\"eyebrowX\":3,\"eyebrowY\":4,\"eye\":\"eye_011\",\"eyeScale\":5,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_007\",\"noseScale\":4,\"noseY\":4,\"mouth\":\"mouth_012\",\"mouthScale\":6,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"teak001\"}",
            "{\"face\":\"face_round_01\",\"faceColor\":2,\"hairFront\":\"hair_00_front\",\"hairBack\":\"hair_00_back\",\"hairColor\":3,\"eyebrow\":\"eyeblow_012\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":4,\"eyebrowY\":4,\"eye\":\"eye_021\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_002\",\"noseScale\":2,\"noseY\":3,\"mouth\":\"mouth_019\",\"mouthScale\":6,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"teak001\",\"accessory_2\":\"hige001\",\"accessory_3\":\"hige002\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":2,\"hairFront\":\"hair_01_front\",\"hairBack\":\"hair_01_back\",\"hairColor\":1,\"eyebrow\":\"eyeblow_008\",\"eyebrowScale\":4,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":5,\"eye\":\"eye_018\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":5,\"eyeY\":5,\"nose\":\"nose_003\",\"noseScale\":4,\"noseY\":5,\"mouth\":\"mouth_011\",\"mouthScale\":6,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"hige001\"}",
            "{\"face\":\"face_oval_01\",\"faceColor\":3,\"hairFront\":\"hair_26_front\",\"hairBack\":\"hair_26_back\",\"hairColor\":1,\"eyebrow\":\"eyeblow_005\",\"eyebrowScale\":5,\"eyebrowRotate\":5,\"eyebrowX\":4,\"eyebrowY\":5,\"eye\":\"eye_019\",\"eyeScale\":5,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":5,\"nose\":\"nose_003\",\"noseScale\":5,\"noseY\":5,\"mouth\":\"mouth_018\",\"mouthScale\":5,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"hige004\",\"accessory_2\":\"hige001\"}",
            "{\"face\":\"face_oval_01\",\"faceColor\":0,\"hairFront\":\"hair_18_front\",\"hairBack\":\"hair_18_back\",\"hairColor\":2,\"eyebrow\":\"eyeblow_001\",\"eyebrowScale\":5,\"eyebrowRotate\":5,\"eyebrowX\":4,\"eyebrowY\":5,\"eye\":\"eye_009\",\"eyeScale\":5,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":5,\"nose\":\"nose_001\",\"noseScale\":5,\"noseY\":5,\"mouth\":\"mouth_008\",\"mouthScale\":5,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"tatto001\"}",
            "{\"face\":\"face_square_01\",\"faceColor\":0,\"hairFront\":\"hair_29_front\",\"hairBack\":\"hair_29_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_003\",\"eyebrowScale\":4,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":4,\"eye\":\"eye_021\",\"eyeScale\":4,\"eyeRotate\":3,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_006\",\"noseScale\":4,\"noseY\":4,\"mouth\":\"mouth_006\",\"mouthScale\":8,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"hige001\"}",
            "{\"face\":\"face_oval_01\",\"faceColor\":0,\"hairFront\":\"hair_04_front\",\"hairBack\":\"hair_04_back\",\"hairColor\":4,\"eyebrow\":\"eyeblow_001\",\"eyebrowScale\":3,\"eyebrowRotate\":4,\"eyebrowX\":4,\"eyebrowY\":4,\"eye\":\"eye_011\",\"eyeScale\":4,\"eyeRotate\":3,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_012\",\"noseScale\":3,\"noseY\":3,\"mouth\":\"mouth_004\",\"mouthScale\":7,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"tatto002\",\"accessory_2\":\"ear001\"}",
            "{\"face\":\"face_square_01\",\"faceColor\":7,\"hairFront\":\"hair_17_front\",\"hairBack\":\"hair_17_back\",\"hairColor\":5,\"eyebrow\":\"eyeblow_010\",\"eyebrowScale\":5,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":4,\"eye\":\"eye_019\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":5,\"eyeY\":4,\"nose\":\"nose_008\",\"noseScale\":3,\"noseY\":6,\"mouth\":\"mouth_013\",\"mouthScale\":8,\"mouthY\":7,\"bodyHeight\":63,\"bodyBuild\":63}",
            "{\"face\":\"face_square_01\",\"faceColor\":3,\"hairFront\":\"hair_06_front\",\"hairBack\":\"hair_06_back\",\"hairColor\":7,\"eyebrow\":\"eyeblow_010\",\"eyebrowScale\":4,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":5,\"eye\":\"eye_008\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":5,\"eyeY\":5,\"nose\":\"nose_006\",\"noseScale\":4,\"noseY\":5,\"mouth\":\"mouth_015\",\"mouthScale\":6,\"mouthY\":7,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"teak001\"}",
            "{\"face\":\"face_square_02\",\"faceColor\":3,\"hairFront\":\"hair_03_front\",\"hairBack\":\"hair_03_back\",\"hairColor\":6,\"eyebrow\":\"eyeblow_003\",\"eyebrowScale\":4,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":4,\"eye\":\"eye_010\",\"eyeScale\":4,\"eyeRotate\":3,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_002\",\"noseScale\":4,\"noseY\":4,\"mouth\":\"mouth_007\",\"mouthScale\":8,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"hige001\",\"accessory_2\":\"tatto002\"}",
            "{\"face\":\"face_square_01\",\"faceColor\":0,\"hairFront\":\"hair_23_front\",\"hairBack\":\"hair_23_back\",\"hairColor\":2,\"eyebrow\":\"eyeblow_006\",\"eyebrowScale\":4,\"eyebrowRotate\":4,\"eyebrowX\":3,\"eyebrowY\":4,\"eye\":\"eye_018\",\"eyeScale\":5,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_010\",\"noseScale\":4,\"noseY\":4,\"mouth\":\"mouth_004\",\"mouthScale\":6,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"hige004\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":3,\"hairFront\":\"hair_31_front\",\"hairBack\":\"hair_31_back\",\"hairColor\":4,\"eyebrow\":\"eyeblow_011\",\"eyebrowScale\":3,\"eyebrowRotate\":4,\"eyebrowX\":4,\"eyebrowY\":4,\"eye\":\"eye_018\",\"eyeScale\":4,\"eyeRotate\":3,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_012\",\"noseScale\":3,\"noseY\":3,\"mouth\":\"mouth_010\",\"mouthScale\":7,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"scar001\",\"accessory_2\":\"ear002\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":4,\"hairFront\":\"hair_25_front\",\"hairBack\":\"hair_25_back\",\"hairColor\":2,\"eyebrow\":\"eyeblow_008\",\"eyebrowScale\":4,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":5,\"eye\":\"eye_012\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":5,\"eyeY\":5,\"nose\":\"nose_002\",\"noseScale\":4,\"noseY\":5,\"mouth\":\"mouth_010\",\"mouthScale\":6,\"mouthY\":7,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"scar001\",\"accessory_2\":\"tatto002\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":4,\"hairFront\":\"hair_30_front\",\"hairBack\":\"hair_30_back\",\"hairColor\":7,\"eyebrow\":\"eyeblow_012\",\"eyebrowScale\":4,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":5,\"eye\":\"eye_008\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":5,\"eyeY\":5,\"nose\":\"nose_007\",\"noseScale\":4,\"noseY\":5,\"mouth\":\"mouth_010\",\"mouthScale\":6,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"scar001\",\"accessory_2\":\"tatto002\"}",
            "{\"face\":\"face_square_02\",\"faceColor\":6,\"hairFront\":\"hair_10_front\",\"hairBack\":\"hair_10_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_011\",\"eyebrowScale\":4,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":5,\"eye\":\"eye_016\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":5,\"eyeY\":5,\"nose\":\"nose_012\",\"noseScale\":4,\"noseY\":5,\"mouth\":\"mouth_009\",\"mouthScale\":6,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"scar002\",\"accessory_2\":\"ear003\",\"accessory_3\":\"hige001\"}",
            "{\"face\":\"face_round_02\",\"faceColor\":5,\"hairFront\":\"hair_06_front\",\"hairBack\":\"hair_06_back\",\"hairColor\":3,\"eyebrow\":\"eyeblow_007\",\"eyebrowScale\":4,\"eyebrowRotate\":4,\"eyebrowX\":3,\"eyebrowY\":4,\"eye\":\"eye_019\",\"eyeScale\":5,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":3,\"nose\":\"nose_004\",\"noseScale\":4,\"noseY\":4,\"mouth\":\"mouth_011\",\"mouthScale\":6,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear002\"}",
        };
        /// <summary>
        /// Gender-specific preset faces written as JSON objects, which SetDefaultFaceData
        /// deserializes with MiniJSON and hands to PlayerDataHelper.ParseFace. An entry is picked
        /// by the profile's face number when that number is in range, otherwise at random. Entries
        /// differ in which accessory_N keys they include, so a preset may carry no accessories or
        /// several; the female table is also used for any gender other than Male.
        /// </summary>
        private static string[] femaleFaceDefault_ =
        {
            "{\"face\":\"face_oval_01\",\"faceColor\":1,\"hairFront\":\"hair_22_front\",\"hairBack\":\"hair_22_back\",\"hairColor\":1,\"eyebrow\":\"eyeblow_008\",\"eyebrowScale\":2,\"eyebrowRotate\":3,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_017\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_001\",\"noseScale\":3,\"noseY\":1,\"mouth\":\"mouth_017\",\"mouthScale\":5,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63}",
            "{\"face\":\"face_round_01\",\"faceColor\":1,\"hairFront\":\"hair_19_front\",\"hairBack\":\"hair_19_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_009\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_010\",\"eyeScale\":4,\"eyeRotate\":5,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_009\",\"noseScale\":5,\"noseY\":2,\"mouth\":\"mouth_011\",\"mouthScale\":4,\"mouthY\":4,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"teak001\"}",
            "{\"face\":\"face_square_01\",\"faceColor\":6,\"hairFront\":\"hair_27_front\",\"hairBack\":\"hair_27_back\",\"hairColor\":2,\"eyebrow\":\"eyeblow_006\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_012\",\"eyeScale\":4,\"eyeRotate\":5,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_005\",\"noseScale\":5,\"noseY\":2,\"mouth\":\"mouth_005\",\"mouthScale\":4,\"mouthY\":4,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"tatto002\",\"accessory_2\":\"ear002\"}",
            "{\"face\":\"face_oval_01\",\"faceColor\":5,\"hairFront\":\"hair_09_front\",\"hairBack\":\"hair_09_back\",\"hairColor\":6,\"eyebrow\":\"eyeblow_006\",\"eyebrowScale\":2,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_015\",\"eyeScale\":3,\"eyeRotate\":5,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_001\",\"noseScale\":4,\"noseY\":2,\"mouth\":\"mouth_014\",\"mouthScale\":3,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"tatto001\",\"accessory_2\":\"ear002\"}",
            "{\"face\":\"face_square_01\",\"faceColor\":2,\"hairFront\":\"hair_25_front\",\"hairBack\":\"hair_25_back\",\"hairColor\":2,\"eyebrow\":\"eyeblow_008\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_019\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_002\",\"noseScale\":3,\"noseY\":2,\"mouth\":\"mouth_011\",\"mouthScale\":4,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63}",
            "{\"face\":\"face_oval_01\",\"faceColor\":0,\"hairFront\":\"hair_16_front\",\"hairBack\":\"hair_16_back\",\"hairColor\":2,\"eyebrow\":\"eyeblow_001\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":2,\"eye\":\"eye_001\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_007\",\"noseScale\":3,\"noseY\":2,\"mouth\":\"mouth_004\",\"mouthScale\":4,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63}",
            "{\"face\":\"face_round_01\",\"faceColor\":2,\"hairFront\":\"hair_21_front\",\"hairBack\":\"hair_21_back\",\"hairColor\":5,\"eyebrow\":\"eyeblow_009\",\"eyebrowScale\":2,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_014\",\"eyeScale\":3,\"eyeRotate\":5,\"eyeX\":3,\"eyeY\":2,\"nose\":\"nose_009\",\"noseScale\":4,\"noseY\":1,\"mouth\":\"mouth_011\",\"mouthScale\":3,\"mouthY\":4,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear003\",\"accessory_2\":\"teak001\"}",
            "{\"face\":\"face_oval_01\",\"faceColor\":7,\"hairFront\":\"hair_08_front\",\"hairBack\":\"hair_08_back\",\"hairColor\":4,\"eyebrow\":\"eyeblow_009\",\"eyebrowScale\":2,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_011\",\"eyeScale\":3,\"eyeRotate\":5,\"eyeX\":3,\"eyeY\":2,\"nose\":\"nose_009\",\"noseScale\":4,\"noseY\":2,\"mouth\":\"mouth_015\",\"mouthScale\":3,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63}",
            "{\"face\":\"face_oval_01\",\"faceColor\":6,\"hairFront\":\"hair_28_front\",\"hairBack\":\"hair_28_back\",\"hairColor\":6,\"eyebrow\":\"eyeblow_006\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_006\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_002\",\"noseScale\":3,\"noseY\":2,\"mouth\":\"mouth_014\",\"mouthScale\":4,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear001\"}",
            "{\"face\":\"face_round_01\",\"faceColor\":3,\"hairFront\":\"hair_14_front\",\"hairBack\":\"hair_14_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_003\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_012\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_007\",\"noseScale\":3,\"noseY\":2,\"mouth\":\"mouth_017\",\"mouthScale\":4,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear001\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":0,\"hairFront\":\"hair_04_front\",\"hairBack\":\"hair_04_back\",\"hairColor\":2,\"eyebrow\":\"eyeblow_008\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_021\",\"eyeScale\":4,\"eyeRotate\":5,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_004\",\"noseScale\":5,\"noseY\":2,\"mouth\":\"mouth_018\",\"mouthScale\":4,\"mouthY\":4,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear003\"}",
            "{\"face\":\"face_round_01\",\"faceColor\":2,\"hairFront\":\"hair_13_front\",\"hairBack\":\"hair_13_back\",\"hairColor\":6,\"eyebrow\":\"eyeblow_009\",\"eyebrowScale\":2,\"eyebrowRotate\":3,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_007\",\"eyeScale\":3,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_012\",\"noseScale\":3,\"noseY\":1,\"mouth\":\"mouth_004\",\"mouthScale\":5,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"teak001\",\"accessory_2\":\"ear003\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":1,\"hairFront\":\"hair_07_front\",\"hairBack\":\"hair_07_back\",\"hairColor\":3,\"eyebrow\":\"eyeblow_001\",\"eyebrowScale\":2,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_001\",\"eyeScale\":3,\"eyeRotate\":5,\"eyeX\":3,\"eyeY\":2,\"nose\":\"nose_001\",\"noseScale\":4,\"noseY\":2,\"mouth\":\"mouth_007\",\"mouthScale\":3,\"mouthY\":4,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear001\"}",
            "{\"face\":\"face_oval_01\",\"faceColor\":3,\"hairFront\":\"hair_22_front\",\"hairBack\":\"hair_22_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_008\",\"eyebrowScale\":2,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_015\",\"eyeScale\":3,\"eyeRotate\":5,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_010\",\"noseScale\":4,\"noseY\":2,\"mouth\":\"mouth_016\",\"mouthScale\":3,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear002\"}",
            "{\"face\":\"face_round_01\",\"faceColor\":1,\"hairFront\":\"hair_15_front\",\"hairBack\":\"hair_15_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_009\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_008\",\"eyeScale\":4,\"eyeRotate\":5,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_009\",\"noseScale\":4,\"noseY\":2,\"mouth\":\"mouth_012\",\"mouthScale\":3,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"teak001\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":3,\"hairFront\":\"hair_04_front\",\"hairBack\":\"hair_04_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_001\",\"eyebrowScale\":2,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_017\",\"eyeScale\":4,\"eyeRotate\":5,\"eyeX\":5,\"eyeY\":2,\"nose\":\"nose_001\",\"noseScale\":4,\"noseY\":2,\"mouth\":\"mouth_010\",\"mouthScale\":4,\"mouthY\":4,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear001\",\"accessory_2\":\"scar001\"}",
            "{\"face\":\"face_oval_02\",\"faceColor\":0,\"hairFront\":\"hair_19_front\",\"hairBack\":\"hair_19_back\",\"hairColor\":7,\"eyebrow\":\"eyeblow_006\",\"eyebrowScale\":2,\"eyebrowRotate\":5,\"eyebrowX\":3,\"eyebrowY\":2,\"eye\":\"eye_017\",\"eyeScale\":4,\"eyeRotate\":5,\"eyeX\":5,\"eyeY\":2,\"nose\":\"nose_005\",\"noseScale\":3,\"noseY\":2,\"mouth\":\"mouth_008\",\"mouthScale\":4,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"ear003\"}",
            "{\"face\":\"face_square_01\",\"faceColor\":3,\"hairFront\":\"hair_18_front\",\"hairBack\":\"hair_18_back\",\"hairColor\":7,\"eyebrow\":\"eyeblow_006\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_014\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_006\",\"noseScale\":3,\"noseY\":2,\"mouth\":\"mouth_012\",\"mouthScale\":4,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"teak001\",\"accessory_2\":\"ear003\"}",
            "{\"face\":\"face_oval_01\",\"faceColor\":2,\"hairFront\":\"hair_27_front\",\"hairBack\":\"hair_27_back\",\"hairColor\":1,\"eyebrow\":\"eyeblow_008\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_010\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_002\",\"noseScale\":3,\"noseY\":2,\"mouth\":\"mouth_007\",\"mouthScale\":4,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"teak001\"}",
            "{\"face\":\"face_oval_01\",\"faceColor\":4,\"hairFront\":\"hair_27_front\",\"hairBack\":\"hair_27_back\",\"hairColor\":5,\"eyebrow\":\"eyeblow_008\",\"eyebrowScale\":3,\"eyebrowRotate\":5,\"eyebrowX\":2,\"eyebrowY\":2,\"eye\":\"eye_012\",\"eyeScale\":4,\"eyeRotate\":4,\"eyeX\":4,\"eyeY\":2,\"nose\":\"nose_001\",\"noseScale\":3,\"noseY\":2,\"mouth\":\"mouth_017\",\"mouthScale\":4,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63,\"accessory_1\":\"tatto002\",\"accessory_2\":\"ear002\"}",
        };

        //-----------------------------------------------------------------------
        // Update
        //-----------------------------------------------------------------------
        public void Update()
        {
            // Input is handled first so that, when a tab button changes editMode_ this frame, the
            // flags pushed below already show the new tab's panel and hide the old one on the same
            // frame.
            ProcOperate();

            if (menu_ != null)
            {
                // The menu gets the flags unchanged, unlike the three panels below, because the
                // tab bar is needed on every tab.
                menu_.SetDisp(isDisp_);
                menu_.SetOperate(isOperate_);
                menu_.Update();
            }
            if (face_ != null)
            {
                // A panel is shown and operable only while its own tab is open, so with editMode_
                // == Body the face and accessory panels receive false for both flags.
                face_.SetDisp(isDisp_ && (editMode_ == EditMode.Face));
                face_.SetOperate(isOperate_ && (editMode_ == EditMode.Face));
                face_.Update();
            }
            if (body_ != null)
            {
                body_.SetDisp(isDisp_ && (editMode_ == EditMode.Body));
                body_.SetOperate(isOperate_ && (editMode_ == EditMode.Body));
                body_.Update();
            }
            if (acce_ != null)
            {
                acce_.SetDisp(isDisp_ && (editMode_ == EditMode.Acce));
                acce_.SetOperate(isOperate_ && (editMode_ == EditMode.Acce));
                acce_.Update();
            }

            // Runs last so the model is positioned and updated after any face data change made by
            // ProcOperate this frame.
            SetupDisp();
        }

        //-----------------------------------------------------------------------
        // Init
        //-----------------------------------------------------------------------
        public void Init(bool isReedit)
        {
            // Read later by SetDefaultFaceData's caller below and by DoHomeNaviBarButtonCommand
            // when RETURN is pressed.
            isReedit_ = isReedit;

            // The four panels are created and initialised before the model, and all of them exist
            // before RestoreAvatarProp and ChangeToFace, which read face_ and body_.
            menu_ = new AvatarEditMenu();
            solritor.Debug.Assert(menu_ != null);
            menu_.Init();

            face_ = new AvatarEditFace();
            solritor.Debug.Assert(face_ != null);
            face_.Init();

            body_ = new AvatarEditBody();
            solritor.Debug.Assert(body_ != null);
            body_.Init();

            acce_ = new AvatarEditAccessory();
            solritor.Debug.Assert(acce_ != null);
            acce_.Init();

            // The model is built from player_ here, before any face data is chosen; the face data
            // is applied to it just below.
            model_ = new AvatarModel(player_, null, 0);
            solritor.Debug.Assert(model_ != null);

            // 再編集ならプレイヤーのフェイスデータ、そうでなければデフォルトを使う
            if (isReedit_)
            {
                model_.SetFaceData(player_.FaceData);
            }
            else
            {
                SetDefaultFaceData();
            }
            // The model's animation is started only after its face data is set, whichever source
            // that data came from.
            model_.StartAnim(AvatarModel.AnimType.Wait, 0);

            // faceSelect_ is cleared and then recomputed from the loaded face data for face_'s
            // current mode; RestoreAvatarBodyProp moves the body sliders to the loaded BodyHeight
            // and BodyBuild, so a preset's value of 63 becomes slider level 63.
            faceSelect_ = 0;
            RestoreAvatarProp();
            RestoreAvatarBodyProp();
            // Opens the face-outline tab, which sets editMode_ to Face and recomputes faceSelect_
            // for that mode before the page and cursor are set.
            ChangeToFace(AvatarEditFace.MODE.FACE);

            // The scene starts hidden and not accepting input; the caller reveals it later through
            // SetDisp and SetOperate. SetupDisp is called once so the model already has its
            // position and scale.
            SetDisp(false);
            SetOperate(false);
            SetupDisp();
            // Music starts last, and only if the BGM_OFF option is not set, as PlayBGM decides.
            PlayBGM(true);
        }

        //-----------------------------------------------------------------------
        // Term
        //-----------------------------------------------------------------------
        public void Term()
        {
            // Music is stopped first, then the model and panels are released in the reverse of
            // Init's creation order; each field is nulled afterwards, so a repeated Term skips
            // them.
            PlayBGM(false);

            if (model_ != null)
            {
                model_.PreDestroy();
                model_ = null;
            }
            if (acce_ != null)
            {
                acce_.Term();
                acce_ = null;
            }
            if (body_ != null)
            {
                body_.Term();
                body_ = null;
            }
            if (face_ != null)
            {
                face_.Term();
                face_ = null;
            }
            if (menu_ != null)
            {
                menu_.Term();
                menu_ = null;
            }
        }

        //-----------------------------------------------------------------------
        // PlayBGM
        //-----------------------------------------------------------------------
        public void PlayBGM(bool isPlay)
        {
            // The BGM_OFF option overrides a play request and turns it into a stop, so
            // PlayBGM(true) with music disabled still stops any playing track.
            isPlay = isPlay && !GameSave.GetOption("BGM_OFF");
            if (isPlay)
            {
                // The scene's track is started looping at half volume; PlayBGM(false) and Term
                // stop the same track name.
                SoundManager.Play("SD_BGM08").Loop(true).Volume(0.5f);
            }
            else
            {
                SoundManager.Stop("SD_BGM08", 0.2f);
            }
        }

        //-----------------------------------------------------------------------
        // SetUIEnable
        //-----------------------------------------------------------------------
        public void SetUIEnable(bool isUIEnable)
        {
            // Forwards the flag to every existing panel regardless of editMode_, unlike SetDisp
            // and SetOperate, and does not reach the model.
            if (menu_ != null)
            {
                menu_.SetUIEnable(isUIEnable);
            }
            if (face_ != null)
            {
                face_.SetUIEnable(isUIEnable);
            }
            if (body_ != null)
            {
                body_.SetUIEnable(isUIEnable);
            }
            if (acce_ != null)
            {
                acce_.SetUIEnable(isUIEnable);
            }
        }

        //-----------------------------------------------------------------------
        // SetDisp
        //-----------------------------------------------------------------------
        public void SetDisp(bool isDisp)
        {
            // Shorthand for the two-argument form with isImmediately false.
            SetDisp(isDisp, false);
        }

        /// <summary>
        /// Stores the flag so Update keeps reapplying it every frame, and also forwards it at once
        /// with isImmediately, which Update's per-frame calls never pass; unlike Update, this also
        /// reaches the model.
        /// </summary>
        public void SetDisp(bool isDisp, bool isImmediately)
        {
            isDisp_ = isDisp;
            if (menu_ != null)
            {
                menu_.SetDisp(isDisp_, isImmediately);
            }
            if (face_ != null)
            {
                // Same tab gating as Update: the face panel is only shown while editMode_ is Face,
                // whatever isDisp says.
                face_.SetDisp(isDisp_ && (editMode_ == EditMode.Face), isImmediately);
            }
            if (body_ != null)
            {
                body_.SetDisp(isDisp_ && (editMode_ == EditMode.Body), isImmediately);
            }
            if (acce_ != null)
            {
                acce_.SetDisp(isDisp_ && (editMode_ == EditMode.Acce), isImmediately);
            }
            if (model_ != null)
            {
                // The model follows the scene flag directly; SetupDisp reapplies isDisp_ to it
                // every frame as well.
                model_.SetDisp(isDisp_, isImmediately);
            }
        }

        //-----------------------------------------------------------------------
        // SetOperate
        //-----------------------------------------------------------------------
        public void SetOperate(bool isOperate)
        {
            // Stores the flag for Update's per-frame reapplication; the menu receives it unchanged
            // and each panel only on its own tab, while the model is not involved.
            isOperate_ = isOperate;
            if (menu_ != null)
            {
                menu_.SetOperate(isOperate_);
            }
            if (face_ != null)
            {
                face_.SetOperate(isOperate_ && (editMode_ == EditMode.Face));
            }
            if (body_ != null)
            {
                body_.SetOperate(isOperate_ && (editMode_ == EditMode.Body));
            }
            if (acce_ != null)
            {
                acce_.SetOperate(isOperate_ && (editMode_ == EditMode.Acce));
            }
        }

        //-----------------------------------------------------------------------
        // DoHomeNaviBarButtonCommand
        //-----------------------------------------------------------------------
        public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
        {
            // RETURN leaves differently by flow: a re-edit ends the sequence, while a new avatar
            // goes back to the profile step.
            if (id == HomeNaviBar.BTN_ID.RETURN)
            {
                // The current sequence is cast to AvatarEditSeqObj, so this method must only be
                // called while that sequence is active; a different sequence type makes the cast
                // throw InvalidCastException.
                AvatarEditSeqObj seq = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                if (isReedit_)
                {
                    seq.ChangeToEnd();
                }
                else
                {
                    seq.ChangeToProfile();
                }
            }
            else if (id == HomeNaviBar.BTN_ID.DECIDE)
            {
                AvatarEditSeqObj seq = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                // DECIDE always moves to the confirmation step, whether or not this is a re-edit.
                seq.ChangeToConfirm();
            }
        }

        //-----------------------------------------------------------------------
        // ApplyPlayerJobToAvatarEquipment
        //-----------------------------------------------------------------------
        public void ApplyPlayerJobToAvatarEquipment()
        {
            // Both the player and the model are required; the player's equipment is set up for its
            // job first, and the model then refreshes from the player so the new equipment is
            // shown.
            if ((player_ != null) && (model_ != null))
            {
                PlayerDataHelper.SetupInitialEquipmentByJob(player_, true);
                model_.RefreshEquipment(player_);
            }
        }

        //-----------------------------------------------------------------------
        // SetDefaultFaceData
        //-----------------------------------------------------------------------
        public void SetDefaultFaceData()
        {
            // The face is chosen in this order: a face string carried by the profile object, then
            // the preset at the profile's face number if it is in range, then a random preset for
            // the player's gender.
            if ((player_ != null) && (model_ != null))
            {
                string face = string.Empty;
                int defaultFaceType = -1;
                // GameObject.Find looks up an active object by this name; when none is found, or
                // it has no AvatarProfileName component, face stays empty and defaultFaceType
                // stays -1, which leads to a random preset.
                UnityEngine.GameObject obj = UnityEngine.GameObject.Find("AvatarProfileName_");
                if (obj)
                {
                    AvatarProfileName profile = obj.GetComponent<AvatarProfileName>();
                    if (profile)
                    {
                        // The profile's face number is only taken when isFaceNo is set, so a
                        // faceNo of 0 without the flag does not select the first preset.
                        if (profile.isFaceNo)
                        {
                            defaultFaceType = profile.faceNo;
                        }
                        if (profile.faceData != string.Empty)
                        {
                            face = profile.faceData;
                        }
                    }
                }

                // 引き継いだフェイスデータがあればそれを使う
                if (face != string.Empty)
                {
                } 
                // プレイヤーが男性
                else if (player_.Gender == PlayerGender.Male)
                {
                    // An index of -1, from no profile number, or one at or past the table length
                    // is replaced with Random.Range(0, Length), whose integer form excludes the
                    // upper bound, so the pick is always a valid index; a profile number of 3
                    // keeps preset 3.
                    if ((defaultFaceType < 0) || (defaultFaceType >= maleFaceDefault_.Length))
                    {
                        defaultFaceType = UnityEngine.Random.Range(0, maleFaceDefault_.Length);
                    }
                    face = maleFaceDefault_[defaultFaceType];
                    // Logs the chosen preset index so a random pick can be reproduced by passing
                    // the same face number through the profile.
                    UnityEngine.Debug.Log("maleFaceDefault:" + defaultFaceType);
                } 
                // プレイヤーが女性
                else
                {
                    // Every gender other than Male falls through to the female table, with the
                    // same index check as above.
                    if ((defaultFaceType < 0) || (defaultFaceType >= femaleFaceDefault_.Length))
                    {
                        defaultFaceType = UnityEngine.Random.Range(0, femaleFaceDefault_.Length);
                    }
                    face = femaleFaceDefault_[defaultFaceType];
                    UnityEngine.Debug.Log("femaleFaceDefault:" + defaultFaceType);
                }
                // After logging, the chosen JSON is deserialized by MiniJSON into a dictionary,
                // ParseFace fills player_.FaceData from it, and that object is then handed to the
                // model, so the player's data and the model start from the same values.
                UnityEngine.Debug.Log(face);
                // デフォルトのデータを作る
                PlayerDataHelper.ParseFace(player_.FaceData, (System.Collections.IDictionary)MiniJSON.Json.Deserialize(face));

                // 作ったデータをアバターに適用
                model_.SetFaceData(player_.FaceData);
            }
        }

        //-----------------------------------------------------------------------
        // GetAvatarFaceData
        //-----------------------------------------------------------------------
        public AFLFaceData GetAvatarFaceData()
        {
            // Returns the model's current working face data, including unsaved edits; the result
            // is null before Init and after Term.
            if (model_ != null)
            {
                return model_.GetFaceData();
            }
            return null;
        }

        //-----------------------------------------------------------------------
        // ProcOperate
        //-----------------------------------------------------------------------
        const int kFacePartsSelectColumnNum = 8;
        /// <summary>
        /// kFacePartsSelectColumnNum is the number of select buttons per page, used to join page
        /// and slot into one index; kFacePartsTrsSliderStep is the upper bound of every position,
        /// scale, rotate and width value, whose lower bound is 0.
        /// </summary>
        const int kFacePartsTrsSliderStep = 10;

        /// <summary>
        /// Handles one decided button per frame in a fixed order (tabs, face select, face color,
        /// face adjustment, face page, accessory select, accessory page) and then, every frame,
        /// refreshes the enabled and pressed state of the buttons for the current tab.
        /// </summary>
        private void ProcOperate()
        {
            // Set once a button is handled; every later loop checks it, so at most one button
            // press changes the data in a frame.
            bool isProcDone = false;

            //-------------------------------------------------------------------
            // タブモード変更
            for (int i = (int)AvatarEditMenu.BTN_ID.MODE_FACE; i <= (int)AvatarEditMenu.BTN_ID.MODE_ACCE; ++i)
            {
                // All menu buttons are reset before acting so the same decide state is not seen
                // again next frame.
                if (menu_.IsButtonDecide((AvatarEditMenu.BTN_ID)i))
                {
                    menu_.ResetAllButton();
                    isProcDone = true;
                    SoundManager.Play("KET01");

                    // 計算は面倒なので直列で。ボタンIDと相性のいい並びの決め打ち
                    if ((i >= 0) && (i <= 5))
                    {
                        // The raw index i is compared with 0 to 5, 6 and 7 and cast straight to a
                        // face MODE, so this relies on the six face tab buttons having values 0 to
                        // 5 in MODE order, followed by MODE_BODY and MODE_ACCE; i = 3 opens the
                        // face mode with value 3.
                        ChangeToFace((AvatarEditFace.MODE)i);
                    }
                    else if (i == 6)
                    {
                        ChangeToBody();
                    }
                    else if (i == 7)
                    {
                        ChangeToAccessory();
                    }
                    // Stops after the first decided tab button; isProcDone then skips every panel
                    // button below.
                    break;
                }
            }

            // Panel buttons are only examined when no tab changed this frame.
            if (isProcDone == false)
            {
                //---------------------------------------------------------------
                // フェイスパーツモード時の動作
                // ・選択ボタン
                for (int i = (int)AvatarEditFace.BTN_ID.SELECT_0; i <= (int)AvatarEditFace.BTN_ID.SELECT_7; ++i)
                {
                    // Each select button picks a part for the field that the current face mode
                    // edits.
                    if (face_.IsButtonDecide((AvatarEditFace.BTN_ID)i))
                    {
                        face_.ResetAllButton();
                        isProcDone = true;
                        SoundManager.Play("KET01");

                        // The pattern for every edit below is read, change one field, then
                        // SetFaceData so the model redraws with the change.
                        AFLFaceData faceData = model_.GetFaceData();

                        // The slot becomes a list position across pages, so with page 2 and button
                        // 3 faceId is 8 * 2 + 3 = 19; GetSelectPartsNo then turns that position
                        // into the part number stored in the face data.
                        int faceId = (kFacePartsSelectColumnNum * face_.GetPage()) + i;
                        int partsNo = face_.GetSelectPartsNo(faceId);
                        // Only the field for the current mode is overwritten; the other part types
                        // keep their values.
                        switch (face_.GetMode())
                        {
                            case AvatarEditFace.MODE.FACE:
                                faceData.FacelineType = partsNo;
                                break;
                            case AvatarEditFace.MODE.HAIR:
                                faceData.HairType = partsNo;
                                break;
                            case AvatarEditFace.MODE.EYEBROW:
                                faceData.EyebrowType = partsNo;
                                break;
                            case AvatarEditFace.MODE.EYE:
                                faceData.EyeType = partsNo;
                                break;
                            case AvatarEditFace.MODE.NOSE:
                                faceData.NoseType = partsNo;
                                break;
                            case AvatarEditFace.MODE.MOUTH:
                                faceData.MouthType = partsNo;
                                break;
                        }
                        model_.SetFaceData(faceData);

                        // カーソル移動
                        face_.SetSelectToCursor(faceId);
                        // faceSelect_ keeps the list position, not the part number, so the check
                        // below that disables the chosen button compares positions;
                        // RestoreAvatarProp converts back the other way with GetPartsSelectNo.
                        faceSelect_ = faceId;
                        break;
                    }
                }

                // ・色変更ボタン. (FaceとHairだけ適用)
                for (int i = (int)AvatarEditFace.BTN_ID.COLOR_0; (isProcDone == false) && (i <= (int)AvatarEditFace.BTN_ID.COLOR_7); ++i)
                {
                    // The color is the button's offset from COLOR_0, so COLOR_3 stores 3. In modes
                    // other than FACE and HAIR the press still plays the sound and rewrites the
                    // unchanged data.
                    if (face_.IsButtonDecide((AvatarEditFace.BTN_ID)i))
                    {
                        face_.ResetAllButton();
                        isProcDone = true;
                        SoundManager.Play("KET01");

                        AFLFaceData faceData = model_.GetFaceData();
                        switch (face_.GetMode())
                        {
                            case AvatarEditFace.MODE.FACE:
                                faceData.FacelineColor = i - (int)AvatarEditFace.BTN_ID.COLOR_0;
                                break;
                            case AvatarEditFace.MODE.HAIR:
                                faceData.HairColor = i - (int)AvatarEditFace.BTN_ID.COLOR_0;
                                break;
                        }

                        model_.SetFaceData(faceData);
                        break;
                    }
                }

                // ・位置変形値変更ボタン
                for (int i = (int)AvatarEditFace.BTN_ID.TRS_Y_PREV; (isProcDone == false) && (i <= (int)AvatarEditFace.BTN_ID.TRS_WIDTH_NEXT); ++i)
                {
                    // Each adjustment button moves one value by one step and clamps it to 0
                    // through kFacePartsTrsSliderStep.
                    if (face_.IsButtonDecide((AvatarEditFace.BTN_ID)i))
                    {
                        face_.ResetAllButton();
                        isProcDone = true;
                        SoundManager.Play("KET01");

                        AFLFaceData faceData = model_.GetFaceData();
                        // The field depends on both mode and button; EyebrowY at 0 with TRS_Y_PREV
                        // becomes -1 and is clamped back to 0, and at 10 with TRS_Y_NEXT becomes
                        // 11 and is clamped to 10.
                        switch (face_.GetMode())
                        {
                            case AvatarEditFace.MODE.EYEBROW:
                                switch ((AvatarEditFace.BTN_ID)i)
                                {
                                    case AvatarEditFace.BTN_ID.TRS_Y_PREV:
                                        // Eyebrows and eyes accept all eight adjustment buttons:
                                        // Y, scale, rotate and width, each with a previous and a
                                        // next direction.
                                        faceData.EyebrowY--;
                                        if (faceData.EyebrowY < 0) faceData.EyebrowY = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_Y_NEXT:
                                        faceData.EyebrowY++;
                                        if (faceData.EyebrowY > kFacePartsTrsSliderStep) faceData.EyebrowY = kFacePartsTrsSliderStep;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_SCALE_PREV:
                                        faceData.EyebrowScale--;
                                        if (faceData.EyebrowScale < 0) faceData.EyebrowScale = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_SCALE_NEXT:
                                        faceData.EyebrowScale++;
                                        if (faceData.EyebrowScale > kFacePartsTrsSliderStep) faceData.EyebrowScale = kFacePartsTrsSliderStep;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_ROTATE_PREV:
                                        faceData.EyebrowRotate--;
                                        if (faceData.EyebrowRotate < 0) faceData.EyebrowRotate = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_ROTATE_NEXT:
                                        faceData.EyebrowRotate++;
                                        if (faceData.EyebrowRotate > kFacePartsTrsSliderStep) faceData.EyebrowRotate = kFacePartsTrsSliderStep;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_WIDTH_PREV:
                                        faceData.EyebrowX--;
                                        if (faceData.EyebrowX < 0) faceData.EyebrowX = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_WIDTH_NEXT:
                                        faceData.EyebrowX++;
                                        if (faceData.EyebrowX > kFacePartsTrsSliderStep) faceData.EyebrowX = kFacePartsTrsSliderStep;
                                        break;
                                }
                                break;
                            case AvatarEditFace.MODE.EYE:
                                switch ((AvatarEditFace.BTN_ID)i)
                                {
                                    case AvatarEditFace.BTN_ID.TRS_Y_PREV:
                                        faceData.EyeY--;
                                        if (faceData.EyeY < 0) faceData.EyeY = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_Y_NEXT:
                                        faceData.EyeY++;
                                        if (faceData.EyeY > kFacePartsTrsSliderStep) faceData.EyeY = kFacePartsTrsSliderStep;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_SCALE_PREV:
                                        faceData.EyeScale--;
                                        if (faceData.EyeScale < 0) faceData.EyeScale = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_SCALE_NEXT:
                                        faceData.EyeScale++;
                                        if (faceData.EyeScale > kFacePartsTrsSliderStep) faceData.EyeScale = kFacePartsTrsSliderStep;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_ROTATE_PREV:
                                        faceData.EyeRotate--;
                                        if (faceData.EyeRotate < 0) faceData.EyeRotate = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_ROTATE_NEXT:
                                        faceData.EyeRotate++;
                                        if (faceData.EyeRotate > kFacePartsTrsSliderStep) faceData.EyeRotate = kFacePartsTrsSliderStep;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_WIDTH_PREV:
                                        faceData.EyeX--;
                                        if (faceData.EyeX < 0) faceData.EyeX = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_WIDTH_NEXT:
                                        faceData.EyeX++;
                                        if (faceData.EyeX > kFacePartsTrsSliderStep) faceData.EyeX = kFacePartsTrsSliderStep;
                                        break;
                                }
                                break;
                            // Nose and mouth only have Y and scale, so their rotate and width
                            // buttons change nothing, and in the FACE and HAIR modes every
                            // adjustment button leaves the data unchanged.
                            case AvatarEditFace.MODE.NOSE:
                                switch ((AvatarEditFace.BTN_ID)i)
                                {
                                    case AvatarEditFace.BTN_ID.TRS_Y_PREV:
                                        faceData.NoseY--;
                                        if (faceData.NoseY < 0) faceData.NoseY = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_Y_NEXT:
                                        faceData.NoseY++;
                                        if (faceData.NoseY > kFacePartsTrsSliderStep) faceData.NoseY = kFacePartsTrsSliderStep;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_SCALE_PREV:
                                        faceData.NoseScale--;
                                        if (faceData.NoseScale < 0) faceData.NoseScale = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_SCALE_NEXT:
                                        faceData.NoseScale++;
                                        if (faceData.NoseScale > kFacePartsTrsSliderStep) faceData.NoseScale = kFacePartsTrsSliderStep;
                                        break;
                                }
                                break;
                            case AvatarEditFace.MODE.MOUTH:
                                switch ((AvatarEditFace.BTN_ID)i)
                                {
                                    case AvatarEditFace.BTN_ID.TRS_Y_PREV:
                                        faceData.MouthY--;
                                        if (faceData.MouthY < 0) faceData.MouthY = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_Y_NEXT:
                                        faceData.MouthY++;
                                        if (faceData.MouthY > kFacePartsTrsSliderStep) faceData.MouthY = kFacePartsTrsSliderStep;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_SCALE_PREV:
                                        faceData.MouthScale--;
                                        if (faceData.MouthScale < 0) faceData.MouthScale = 0;
                                        break;
                                    case AvatarEditFace.BTN_ID.TRS_SCALE_NEXT:
                                        faceData.MouthScale++;
                                        if (faceData.MouthScale > kFacePartsTrsSliderStep) faceData.MouthScale = kFacePartsTrsSliderStep;
                                        break;
                                }
                                break;
                        }
                        // The data is written back even when the mode ignored the button, which
                        // only repeats the current values.
                        model_.SetFaceData(faceData);
                        break;
                    }
                }

                // ・ページ送りボタン
                for (int i = (int)AvatarEditFace.BTN_ID.PAGE_PREV; (isProcDone == false) && (i <= (int)AvatarEditFace.BTN_ID.PAGE_NEXT); ++i)
                {
                    // Page buttons wrap around rather than stop at the ends.
                    if (face_.IsButtonDecide((AvatarEditFace.BTN_ID)i))
                    {
                        face_.ResetAllButton();
                        isProcDone = true;
                        SoundManager.Play("KET01");

                        // With pageNum 3, page 0 with PAGE_PREV goes to 2 and page 2 with
                        // PAGE_NEXT goes to 0; this only changes what the panel shows, not the
                        // face data.
                        int page = face_.GetPage();
                        int pageNum = face_.GetPageNum();
                        if (i == (int)AvatarEditFace.BTN_ID.PAGE_PREV) {
                            page -= 1;
                            if (page < 0)
                            {
                                page = (pageNum - 1);
                            }
                        }
                        else if (i == (int)AvatarEditFace.BTN_ID.PAGE_NEXT)
                        {
                            page += 1;
                            if (page >= pageNum)
                            {
                                page = 0;
                            }
                        }
                        face_.SetPage(page);
                        break;
                    }
                }

                //---------------------------------------------------------------
                // アクセサリーモード時の動作
                // ・選択ボタン
                for (int i = (int)AvatarEditAccessory.BTN_ID.S_0; (isProcDone == false) && (i <= (int)AvatarEditAccessory.BTN_ID.S_7); ++i)
                {
                    // Each S_ button is paired with the button at the same offset from PRS_0, so
                    // S_2 and PRS_0 + 2 toggle the same slot.
                    int j = i + (int)AvatarEditAccessory.BTN_ID.PRS_0;
                    if ((acce_.IsButtonDecide((AvatarEditAccessory.BTN_ID)i))
                    || (acce_.IsButtonDecide((AvatarEditAccessory.BTN_ID)j)))
                    {
                        acce_.ResetAllButton();
                        isProcDone = true;
                        SoundManager.Play("KET01");

                        AFLFaceData faceData = model_.GetFaceData();
                        // The literal 8 is the accessory buttons per page; ChangeToAccessory
                        // divides acceSelect_ by kFacePartsSelectColumnNum to find the page, so
                        // the two values must stay equal.
                        int id = (8 * acce_.GetPage()) + i;
                        int partsNo = acce_.GetSelectPartsNo(id);
                        // Selecting toggles the part: a part already in AccessoryTypes is removed,
                        // otherwise it is added while fewer than 8 are worn. With 8 worn, a new
                        // part is not added, yet the sound plays and the data is rewritten;
                        // removing still works.
                        if (faceData.AccessoryTypes.Contains(partsNo))
                        {
                            faceData.AccessoryTypes.Remove(partsNo);
                        }
                        else
                        {
                            if (faceData.AccessoryTypes.Count < 8)
                            {
                                faceData.AccessoryTypes.Add(partsNo);
                            }
                        }
                        model_.SetFaceData(faceData);
                        // Only the position is remembered, for reopening the accessory tab at this
                        // page; the pressed look comes from AccessoryTypes below.
                        acceSelect_ = id;
                        break;
                    }
                }

                // ・ページ送りボタン
                for (int i = (int)AvatarEditAccessory.BTN_ID.PREV; (isProcDone == false) && (i <= (int)AvatarEditAccessory.BTN_ID.NEXT); ++i)
                {
                    // Same wrapping page logic as the face panel, for the accessory list.
                    if (acce_.IsButtonDecide((AvatarEditAccessory.BTN_ID)i))
                    {
                        acce_.ResetAllButton();
                        isProcDone = true;
                        SoundManager.Play("KET01");

                        // With pageNum 3, page 0 with PREV goes to 2 and page 2 with NEXT goes to
                        // 0.
                        int page = acce_.GetPage();
                        int pageNum = acce_.GetPageNum();
                        if (i == (int)AvatarEditAccessory.BTN_ID.PREV) {
                            page -= 1;
                            if (page < 0)
                            {
                                page = (pageNum - 1);
                            }
                        }
                        else if (i == (int)AvatarEditAccessory.BTN_ID.NEXT)
                        {
                            page += 1;
                            if (page >= pageNum)
                            {
                                page = 0;
                            }
                        }
                        acce_.SetPage(page);
                        break;
                    }
                }
            }

            //-------------------------------------------------------------------
            // 現編集状態に応じたパーツ操作の設定
            // タブ
            if (editMode_ == EditMode.Face)
            {
                // Every frame, not just after a press, all tab buttons are made operable except
                // the one for the open tab, so the current tab cannot be chosen again. In face
                // mode that is MODE_FACE + mode, so mode value 2 disables MODE_FACE + 2.
                for (int i = (int)AvatarEditMenu.BTN_ID.MODE_FACE; i <= (int)AvatarEditMenu.BTN_ID.MODE_MOUTH; ++i)
                {
                    menu_.SetButtonOperate((AvatarEditMenu.BTN_ID)i, !(i == ((int)AvatarEditMenu.BTN_ID.MODE_FACE + (int)face_.GetMode())));
                }
                menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_BODY, true);
                menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_ACCE, true);
            }
            else if (editMode_ == EditMode.Body)
            {
                // On the body tab all six face tabs and the accessory tab are operable and only
                // MODE_BODY is not.
                for (int i = (int)AvatarEditMenu.BTN_ID.MODE_FACE; i <= (int)AvatarEditMenu.BTN_ID.MODE_MOUTH; ++i)
                {
                    menu_.SetButtonOperate((AvatarEditMenu.BTN_ID)i, true);
                }
                menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_BODY, false);
                menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_ACCE, true);
            }
            else if (editMode_ == EditMode.Acce)
            {
                // On the accessory tab all six face tabs and the body tab are operable and only
                // MODE_ACCE is not.
                for (int i = (int)AvatarEditMenu.BTN_ID.MODE_FACE; i <= (int)AvatarEditMenu.BTN_ID.MODE_MOUTH; ++i)
                {
                    menu_.SetButtonOperate((AvatarEditMenu.BTN_ID)i, true);
                }
                menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_BODY, true);
                menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_ACCE, false);
            }

            // フェイス
            if (editMode_ == EditMode.Face)
            {
                // The chosen position is split back into page and slot, so faceSelect_ 19 gives
                // page 2 and slot 3; button 3 is disabled only while the panel shows page 2, and
                // on other pages every select button stays operable.
                int selectPage = faceSelect_ / kFacePartsSelectColumnNum;
                int selectNum = faceSelect_ % kFacePartsSelectColumnNum;
                int pageNo = face_.GetPage();
                for (int i = (int)AvatarEditFace.BTN_ID.SELECT_0; i <= (int)AvatarEditFace.BTN_ID.SELECT_7; ++i)
                {
                    face_.SetButtonOperate((AvatarEditFace.BTN_ID)i, (!((pageNo == selectPage) && ((i == selectNum)))));
                }
                // The button of the current color is disabled, so HairColor 4 disables COLOR_0 +
                // 4; in the other face modes the color buttons keep whatever state they had.
                AFLFaceData faceData = model_.GetFaceData();
                switch (face_.GetMode())
                {
                    case AvatarEditFace.MODE.FACE:
                        int btnNo = faceData.FacelineColor;
                        for (int i = (int)AvatarEditFace.BTN_ID.COLOR_0; i <= (int)AvatarEditFace.BTN_ID.COLOR_7; ++i)
                        {
                            face_.SetButtonOperate((AvatarEditFace.BTN_ID)i, !(i == ((int)AvatarEditFace.BTN_ID.COLOR_0 + btnNo)));
                        }
                        break;
                    
                    case AvatarEditFace.MODE.HAIR:
                        btnNo = faceData.HairColor;
                        for (int i = (int)AvatarEditFace.BTN_ID.COLOR_0; i <= (int)AvatarEditFace.BTN_ID.COLOR_7; ++i)
                        {
                            face_.SetButtonOperate((AvatarEditFace.BTN_ID)i, !(i == ((int)AvatarEditFace.BTN_ID.COLOR_0 + btnNo)));
                        }
                        break;
                }
            }

            // Runs in every mode, not only on the body tab, so the body slider levels are written
            // into the face data each frame.
            PreserveAvatarBodyProp();

            // アクセサリー
            if (editMode_ == EditMode.Acce)
            {
                // 選択ボタン表示判定
                AFLFaceData faceData = model_.GetFaceData();
                // Each S_ and PRS_ pair is shown pressed when the part at that slot of the current
                // page is in AccessoryTypes; this is recomputed each frame, so it follows toggles
                // and page changes.
                for (int i = (int)AvatarEditAccessory.BTN_ID.S_0; i <= (int)AvatarEditAccessory.BTN_ID.S_7; ++i)
                {
                    int j = (int)AvatarEditAccessory.BTN_ID.PRS_0 + i;
                    int id = (8 * acce_.GetPage()) + i;
                    int partsNo = acce_.GetSelectPartsNo(id);
                    bool isPress = faceData.AccessoryTypes.Contains(partsNo);

                    acce_.SetButtonPress((AvatarEditAccessory.BTN_ID)i, isPress);
                    acce_.SetButtonPress((AvatarEditAccessory.BTN_ID)j, isPress);
                }
            }
        }

        //---------------------------------------------------------------
        // PreserveAvatarProp.
        private void PreserveAvatarProp()
        {

        }

        //---------------------------------------------------------------
        // RestoreAvatarProp.
        // EditModeに併せて現在のAvatarのパーツ選択状態をデータから復元する
        private void RestoreAvatarProp()
        {
            // Reads the part type for face_'s current mode, so face_.ChangeMode must run before
            // this for the new mode's part to be found.
            AFLFaceData faceData = model_.GetFaceData();
            int partsIndex = 0;
            switch (face_.GetMode())
            {
                case AvatarEditFace.MODE.FACE:
                    partsIndex = faceData.FacelineType;
                    break;
                case AvatarEditFace.MODE.HAIR:
                    partsIndex = faceData.HairType;
                    break;
                case AvatarEditFace.MODE.EYEBROW:
                    partsIndex = faceData.EyebrowType;
                    break;
                case AvatarEditFace.MODE.EYE:
                    partsIndex = faceData.EyeType;
                    break;
                case AvatarEditFace.MODE.NOSE:
                    partsIndex = faceData.NoseType;
                    break;
                case AvatarEditFace.MODE.MOUTH:
                    partsIndex = faceData.MouthType;
                    break;
            }

            // GetPartsSelectNo maps the part number back to its list position, which ChangeToFace
            // then splits into a page and a cursor; in a mode outside the six cases partsIndex
            // stays 0.
            faceSelect_ = face_.GetPartsSelectNo(partsIndex);
        }

        //---------------------------------------------------------------
        private void PreserveAvatarBodyProp()
        {
            // Copies the body slider levels into the face data and pushes them to the model each
            // frame.
            AFLFaceData faceData = model_.GetFaceData();

            int level = body_.GetHeightLevel();
            {
                int k = 0;
                int l = 127;
                int level_cvt = k;
                // Maps a level from 0 to 127 onto the range k to l; with k = 0 and l = 127 the
                // value is unchanged, since 63 * 127 / 127 = 63, and other bounds would rescale
                // with truncating integer division.
                level_cvt = k + (level * (l - k) / 127);
                faceData.BodyHeight = level_cvt;
            }

            level = body_.GetBuildLevel();
            {
                int k = 0;
                int l = 127;
                int level_cvt = k;
                level_cvt = k + (level * (l - k) / 127);
                faceData.BodyBuild = level_cvt;
            }

            // The model receives the data every frame, even when neither slider moved.
            model_.SetFaceData(faceData);

        }

        //---------------------------------------------------------------
        private void RestoreAvatarBodyProp()
        {
            // Inverse of PreserveAvatarBodyProp: moves the body sliders to the values stored in
            // the face data.
            AFLFaceData faceData = model_.GetFaceData();

            {
                int val = faceData.BodyHeight;
                int k = 0;
                int l = 127;
                int level_cvt = 0;
                // With k = 0 and l = 127 this gives back the stored value, so BodyHeight 100
                // becomes level 100 and the two conversions round-trip without drift.
                level_cvt = (127 * (val - k) / (l - k));
                body_.SetHeightLevel(level_cvt);
            }
            {
                int val = faceData.BodyBuild;
                int k = 0;
                int l = 127;
                int level_cvt = 0;
                level_cvt = (127 * (val - k) / (l - k));
                body_.SetBuildLevel(level_cvt);
            }
        }

        //-----------------------------------------------------------------------
        // PreserveAvatarAccessoryProp.
        private void PreserveAvatarAccessoryProp()
        {

        }

        //---------------------------------------------------------------
        // RestoreAvatarAccessoryProp.
        private void RestoreAvatarAccessoryProp()
        {
        }

        //-----------------------------------------------------------------------
        // ChangeToFace.
        private void ChangeToFace(AvatarEditFace.MODE mode)
        {
            // The mode is changed before RestoreAvatarProp because that method reads
            // face_.GetMode(); the page is then derived from the recomputed position, so
            // faceSelect_ 19 opens page 2 with the cursor on slot 3.
            face_.ChangeMode(mode);
            RestoreAvatarProp();
            face_.SetPage((faceSelect_ / kFacePartsSelectColumnNum));
            face_.SetSelectToCursor(faceSelect_);
            editMode_ = EditMode.Face;
        }

        //-----------------------------------------------------------------------
        // ChangeToBody.
        private void ChangeToBody()
        {
            // The sliders are reloaded from the face data when the body tab opens, keeping them in
            // line with data that was loaded or edited elsewhere.
            RestoreAvatarBodyProp();
            editMode_ = EditMode.Body;
        }

        //-----------------------------------------------------------------------
        // ChangeToAccessory.
        private void ChangeToAccessory()
        {
            // The panel is set up before its page is chosen; acceSelect_ survives tab changes, so
            // reopening the tab with acceSelect_ 13 shows page 13 / 8 = 1.
            acce_.Setup();
            RestoreAvatarAccessoryProp();
            acce_.SetPage((acceSelect_ / kFacePartsSelectColumnNum));
            editMode_ = EditMode.Acce;
        }

        //-----------------------------------------------------------------------
        // SetupDisp()
        // 各パーツでレイアウトや見た目が変わる場合はここで設定する
        private enum EditMode
        {
            /// <summary>
            /// Face must stay 0, the value editMode_ has before Init; Num is a count of the values
            /// above, not a mode.
            /// </summary>
            Face = 0,
            Body,
            Acce,

            Num,
        };
        //-----------------------------------------------------------------------
        private void SetupDisp()
        {
            // Places and scales the model for the current resolution every frame, and reapplies
            // isDisp_ to it.
            if (model_ != null)
            {
                UnityEngine.Vector2 resolution = GameConst.GetResolution();
                float res_ratio = GameConst.GetResolutionRatio();
                UnityEngine.Vector3 modelPos;
                // Landscape screens use the first formula; portrait and square screens use the
                // second.
                if (resolution.y < resolution.x)
                {
                    // The model is lowered by a share of the screen height that grows with the
                    // aspect ratio; at 1920 by 1080 with a ratio of 1, y = 1080 * -(0.5 - 0.375 /
                    // (1.778 * 2)) ≈ -426, and z is fixed at -10.
                    modelPos = new UnityEngine.Vector3(0, (resolution.y / res_ratio) * -(0.50f - 0.3750f / ((resolution.x / resolution.y) * 2)), (-10));
                }
                else
                {
                    // In portrait the model is also shifted left by an amount that grows with how
                    // tall the screen is; at 1080 by 1920 with a ratio of 1, x = 1080 * -0.125 *
                    // (1.778 - 1) ≈ -105 and y = 1920 * -0.3125 = -600, while a square screen gets
                    // x = 0.
                    modelPos = new UnityEngine.Vector3((resolution.x / res_ratio) * -0.125f * ((resolution.y / resolution.x) - 1), (resolution.y / res_ratio) * -0.3125f, (-10));
                }
                // The model is enlarged by 1.25 in x and y on every resolution, with depth scale
                // left at 1.
                UnityEngine.Vector3 modelScale = new UnityEngine.Vector3(1.25f, 1.25f, 1.00f);

                // Visibility, position and scale are all set before the model's own Update, so the
                // frame is drawn with this frame's values.
                model_.SetDisp(isDisp_);
                model_.SetPos(modelPos);
                model_.SetScale(modelScale);
                model_.Update();
            }
        }
    }
}
