/*
 * Interface of paired begin and end callbacks around lazy loading and unloading.
 */
namespace MelnoNo.BasicRuntime.Overlays
{
    public interface ILazyManager
    {
        void OnBeginLoadLazy();
        void OnEndLoadLazy();

        void OnBeginUnloadLazy();
        void OnEndUnloadLazy();
    }
}
