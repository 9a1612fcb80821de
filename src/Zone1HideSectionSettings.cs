/*
 * Keeps the Zone1 hide section's values in one place: object names, staging and backup folder
 * names, box dimensions and tolerances, output folders and asset paths, and name lists built from
 * them. The class holds no state beyond its static readonly arrays, which fix only the array
 * reference, so any caller can still overwrite their elements. Two helpers build a skin mesh asset
 * path and test whether a surface role is a floor role.
 */
using UnityEngine;

/// <summary>
/// Zone1 完全洞窟化 HideSection の定数・法則（値の単一出所）。
/// </summary>
public static class Zone1HideSectionSettings
{
    // ===== シーン参照 =====
    public const string RequiredScenePath = "Assets/バックアップ.unity";

    // ===== ルート系統 =====
    public const string BlockoutRootName = "_Blockout";
    /// <summary>
    /// Zone1RootName, CinematicRootName, HideRoomName and CaveArtRootName appear in none of the
    /// name arrays below.
    /// </summary>
    public const string Zone1RootName = "Zone1_EncounterEscape";
    public const string CinematicRootName = "_HideCinematic";
    public const string HideRoomName = "HideRoom";
    public const string CaveArtRootName = "_CaveArt";

    // ===== 置き場・退避 =====
    public const string StagingRootName = "_HideSection_Rebuild_Staging";
    /// <summary>
    /// StagingRootName above and the five names from here through StagingSkinPreviewName are
    /// repeated as string literals in NewExcludeFolderNames, so a rename here must be repeated
    /// there by hand.
    /// </summary>
    public const string LegacyBackupName = "_HideSection_LegacyBackup";
    public const string LegacyPreviewBackupName = "_HideSection_LegacyPreviewBackup";
    public const string RollbackRootName = "_HideSection_Rebuild_RollbackStaging";
    /// <summary>
    /// OfficialSkinPreviewName has no leading underscore, unlike its staging counterpart
    /// StagingSkinPreviewName.
    /// </summary>
    public const string OfficialSkinPreviewName = "Zone1_HideSection_FullCaveSkinPreview";
    public const string StagingSkinPreviewName = "_Zone1_HideSection_FullCaveSkin_Staging";

    // ===== 周辺部材・非対象（触らない） =====
    public const string FloorHideHoleName = "Floor_HideHole";
    /// <summary>
    /// FloorHideHoleName above and every name from here through HideReturnBlockerName also appear
    /// in GameplayKeepNames through these constants, so renaming one here carries over to that
    /// list.
    /// </summary>
    public const string FloorPostHideName = "Floor_PostHide";
    public const string WarpAnchorName = "PlayerWarpAnchor_Hide";
    public const string TriggerName = "Trig_HideCinematic";
    public const string CameraName = "CinematicCamera_Hide";
    public const string PassByApproachName = "EnemyPassBy_Approach";
    public const string PassByCrossName = "EnemyPassBy_Cross";
    public const string PassByExitName = "EnemyPassBy_Exit";
    public const string HideReturnBlockerName = "HideReturnBlocker";

    // ===== HideRoom 本体 名前索引 =====
    public const string NameFloor = "HideRoom_Floor";
    /// <summary>
    /// NameFloor above and the names through NameEntranceRight make up RequiredGeometryNames in
    /// this order. They are also the last seven entries of LegacyGeometryNames, after five older
    /// literal names.
    /// </summary>
    public const string NameCeiling = "HideRoom_Ceiling";
    public const string NameBack = "HideRoom_Wall_Back";
    public const string NameNorth = "HideRoom_Wall_North";
    public const string NameSouth = "HideRoom_Wall_South";
    public const string NameEntranceLeft = "HideRoom_Wall_Entrance_Left";
    public const string NameEntranceRight = "HideRoom_Wall_Entrance_Right";
    /// <summary>
    /// ConnectorRootName is not in ConnectorGeometryNames, which lists only the four connector
    /// names below it.
    /// </summary>
    public const string ConnectorRootName = "HideRoom_Connector";
    public const string NameConnectorFloor = "HideRoom_Connector_Floor";
    public const string NameConnectorCeiling = "HideRoom_Connector_Ceiling";
    public const string NameConnectorWallLeft = "HideRoom_Connector_Wall_Left";
    public const string NameConnectorWallRight = "HideRoom_Connector_Wall_Right";

    // ===== 箱本体寸法 =====
    /// <summary>部屋内空間の横幅(m)。</summary>
    public const float InteriorWidth = 4.4f;
    /// <summary>部屋内空間の奥行(m)。</summary>
    public const float InteriorDepth = 4.2f;
    /// <summary>部屋内高さ(m)。</summary>
    public const float InteriorHeight = 1.2f;
    /// <summary>マーカー側開口の幅(m)。</summary>
    public const float EntranceWidth = 1.2f;
    /// <summary>床・天井スラブ厚み(m)。</summary>
    public const float SlabThickness = 0.2f;
    /// <summary>コーナー重なり(m)。</summary>
    public const float CornerOverlap = 0.01f;

    // ===== skin =====
    public const float SkinOffset = 0.006f;
    public const float FloorTopMatchTol = 0.02f;
    public const float FloorPairMaxDelta = 0.1f;
    public const float MinInteriorDirLen = 0.2f;
    public const float ConnectorGapMin = 0.01f;
    /// <summary>
    /// ConnectorGapMin 0.01 and ConnectorGapMax 0.5 are named as a lower and upper bound, so keep
    /// Min below Max when tuning.
    /// </summary>
    public const float ConnectorGapMax = 0.5f;
    public const float AxisDotTol = 0.02f;
    /// <summary>OBB判定の誤差許容(m)。</summary>
    public const float ObbTol = 0.005f;
    public const float SeatGapMax = 0.03f;
    /// <summary>
    /// Degenerate has the same value as MinFaceArea and as the literal squared-length cutoff in
    /// HideRoomSurfaceMarker.GetInteriorNormalWorld. The three are separate values, so changing one
    /// leaves the others as they are.
    /// </summary>
    public const float Degenerate = 0.0001f;

    // ===== generation =====
    public const float SkinExposePush = 0.01f;
    /// <summary>
    /// FaceKindDot and SkinNormalDotMin are both 0.99. Read as the dot product of two unit vectors,
    /// that allows about 8.1 degrees between them.
    /// </summary>
    public const float FaceKindDot = 0.99f;
    public const float SkinNormalDotMin = 0.99f;
    public const float SkinGridCell = 0.2f;
    public const float ExposedMajority = 0.6f;
    public const float MinFaceArea = 0.0001f;
    public const float SkinToneAdjacentMaxDist = 0.08f;
    /// <summary>
    /// SkinGridMin 4 and SkinGridMax 24 are named as an integer lower and upper bound, so keep Min
    /// at or below Max.
    /// </summary>
    public const int SkinGridMin = 4;
    public const int SkinGridMax = 24;

    // ===== materials =====
    /// <summary>生成メッシュの出力フォルダ。</summary>
    public const string MeshFolder = "Assets/FPS自作/Generated/Zone1HideSection/Meshes";
    /// <summary>生成マテリアルの出力フォルダ。</summary>
    public const string MaterialFolder = "Assets/FPS自作/Generated/Zone1HideSection/Materials";

    /// <summary>スキン面メッシュの保存パス。</summary>
    public static string SkinMeshAssetPath(string sourceName, HideSectionBoxFaceId faceId, int partition)
    {
        // ToString("00") pads to at least two digits, so source HideRoom_Floor with partition 3
        // gives MeshFolder/HideRoom_Floor_<faceId>_03.asset, while partition 120 stays 120. faceId
        // is written by its enum member name, so renaming a member changes the path.
        return MeshFolder + "/" + sourceName + "_" + faceId.ToString() + "_" + partition.ToString("00") + ".asset";
    }
    /// <summary>
    /// The two material paths are complete asset paths ending in .mat. The three variant constants
    /// below are only prefixes, not complete paths.
    /// </summary>
    public const string FloorSourceMatPath =
        "Assets/Toby Fredson/Modular Dungeon Catacombs - Mobile/Materials/Materials_Mesh/CATA_CaveFloorDry.mat";
    public const string CaveCliffMatPath =
        "Assets/Toby Fredson/Modular Dungeon Catacombs - Mobile/Materials/Materials_Mesh/CaveCliffCATAM.mat";
    /// <summary>既存床variantの再利用元接頭辞。</summary>
    public const string ExistingFloorVariantPrefix =
        "Assets/FPS自作/Generated/CATAM/SurfaceMaterialVariants/Floor_CATA_CaveFloorDry_MacroTone_";
    /// <summary>既存横壁variantの再利用元接頭辞。</summary>
    public const string ExistingWallVariantPrefix =
        "Assets/FPS自作/Generated/CATAM/SurfaceMaterialVariants/Wall_CaveCliffCATAM_MacroTone_";
    /// <summary>既存天井variantの再利用元接頭辞。</summary>
    public const string ExistingCeilingVariantPrefix =
        "Assets/FPS自作/Generated/CATAM/SurfaceMaterialVariants/Ceiling_CaveCliffCATAM_MacroTone_";

    /// <summary><see cref="HideSectionSurfaceRole"/> が床(Floor)または連結床(ConnectorFloor)か。</summary>
    public static bool IsFloorInteriorSandRole(HideSectionSurfaceRole role)
    {
        // True only for Floor and ConnectorFloor; every other HideSectionSurfaceRole returns
        // false.
        return role == HideSectionSurfaceRole.Floor || role == HideSectionSurfaceRole.ConnectorFloor;
    }

    /// <summary>必須7箱名。</summary>
    public static readonly string[] RequiredGeometryNames =
    {
        NameFloor, NameCeiling, NameBack, NameNorth, NameSouth, NameEntranceLeft, NameEntranceRight
    };
    public static readonly string[] ConnectorGeometryNames =
    {
        NameConnectorFloor, NameConnectorCeiling, NameConnectorWallLeft, NameConnectorWallRight
    };

    /// <summary>旧12箱名（旧5面+置換後7）。</summary>
    public static readonly string[] LegacyGeometryNames =
    {
        "HideHole_Wall_A", "HideHole_Wall_B", "HideHole_Back", "Blockout_End", "HideHole_Ceiling",
        NameFloor, NameCeiling, NameBack, NameNorth, NameSouth, NameEntranceLeft, NameEntranceRight
    };

    /// <summary>残置検出の対象にしないゲームプレイ系の名前。</summary>
    public static readonly string[] GameplayKeepNames =
    {
        "_Triggers", "CollapseWall_Blockout", "_ChasePath", "_TutorialArea", "_HideToZone2Walls",
        "_Zone1CollapseEncounter", WarpAnchorName, CameraName,
        PassByApproachName, PassByCrossName, PassByExitName,
        "HideCinematicFadeCanvas", TriggerName, HideReturnBlockerName,
        "HidingSpot", "QTE", "Timeline", "PlayableDirector"
        , "Camera", "Player", "Enemy", FloorHideHoleName, FloorPostHideName
    };

    /// <summary>旧フォルダ名。</summary>
    public static readonly string[] OldRebuildFolderNames =
    {
        "_HideRoom_Geometry_BrokenBackup", "_HideRoom_Rebuild_Staging", "_HideRoom_Rebuild_RollbackStaging"
    };

    /// <summary>出力や削除に使わないフォルダ名。</summary>
    public static readonly string[] NewExcludeFolderNames =
    {
        "_HideSection_Rebuild_Staging", "_HideSection_LegacyBackup", "_HideSection_LegacyPreviewBackup",
        "_HideSection_Rebuild_RollbackStaging", "Zone1_HideSection_FullCaveSkinPreview",
        "_Zone1_HideSection_FullCaveSkin_Staging",
        "_HideRoom_Geometry_BrokenBackup", "_HideRoom_Rebuild_Staging", "_HideRoom_Rebuild_RollbackStaging"
    };

    /// <summary>旧プレビュー root 名。</summary>
    public static readonly string[] OldCatamPreviewRootNames =
    {
        "CATAM_AllRouteWallCaveSkinPreview", "CATAM_AllRouteFloorSandSkinPreview", "CATAM_CeilingCaveSkinPreview"
    };

    /// <summary>旧箱メッシュのファイル名。</summary>
    public static readonly string[] LegacyInteriorOnlyMeshFileNames =
    {
        "HideSection_Floor.asset", "HideSection_Ceiling.asset",
        "HideSection_WallBack.asset", "HideSection_WallNorth.asset", "HideSection_WallSouth.asset",
        "HideSection_EntranceLeft.asset", "HideSection_EntranceRight.asset",
        "HideSection_Floor_Staging.asset", "HideSection_Ceiling_Staging.asset",
        "HideSection_WallBack_Staging.asset", "HideSection_WallNorth_Staging.asset",
        "HideSection_WallSouth_Staging.asset", "HideSection_EntranceLeft_Staging.asset",
        "HideSection_EntranceRight_Staging.asset"
    };
}
