namespace Zendarel.SpaceManagement
{
    /// <summary>
    /// Messages of the space managers.
    /// </summary>
    internal static class Resource
    {
        public const string InvalidTag = "指定流的格式不受BoundTag支持";
    }
}
