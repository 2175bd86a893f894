/*
 * Key made of a heap string and a model URL, filled from an ICCMHash's CCM and ModelUrl or given
 * directly. Heap and Url read the two pair values back.
 */
using Shared.Classes;
using Shared.CCF3;

namespace MelnoNo.BasicRuntime.Streaming
{
    public class CCMKey : Pair<string, ModelUrl>
    {
        public CCMKey(ICCMHash hash)
        {
            base.value1 = hash.CCM;
            base.value2 = hash.ModelUrl;
        }
        public CCMKey(string heapKey, ModelUrl url)
        {
            base.value1 = heapKey;
            base.value2 = url;
        }

        public string Heap
        {
            get { return base.value1; }
        }

        public ModelUrl Url
        {
            get { return base.value2; }
        }
    }
}
