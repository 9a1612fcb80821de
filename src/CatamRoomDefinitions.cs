/*
 * Enumerations naming route piece templates and the materials, surface roles, box faces and face
 * kinds of hide-section geometry; every member takes its default value counting from zero, so
 * reordering any list changes the numbers that stored or serialized values map to.
 */
using UnityEngine;

public enum CATAMRouteTemplateType
{
    StraightNarrow,
    StraightWide,
    CornerLeft,
    CornerRight,
    TJunction,
    CrossJunction,
    RoomSmall,
    RoomLarge,
    EndCap,
    Transition,
    StairUp,
    StairDown,
    LowPassage,
    WallBorderLeft,
    WallBorderRight,
    WallBorderCenter
}

public enum HideSectionMaterialType
{
    FloorSand,
    CaveCliff
}

public enum HideSectionSurfaceRole
{
    Floor,
    Ceiling,
    WallBack,
    WallNorth,
    WallSouth,
    EntranceLeft,
    EntranceRight,
    ConnectorFloor,
    ConnectorCeiling,
    ConnectorWallLeft,
    ConnectorWallRight
}

public enum HideSectionBoxFaceId
{
    PosX,
    NegX,
    PosY,
    NegY,
    PosZ,
    NegZ
}

public enum HideSectionFaceKind
{
    Interior,
    ExteriorOpposite,
    ExposedEdge
}
