/*
 * Cookie texture channel selection; Red through Alpha are 0 to 3, and RGBA is 4.
 */
namespace VLB
{
    public enum CookieChannel
    {
        Red,
        Green,
        Blue,
        Alpha,
        RGBA,
    }
}
