/*
 * Defines an update request as four settable values: a UUID, product id and version strings, and
 * an integer build number.
 */
namespace Shared.UpdateClient.XML
{
    public interface ICompactUpdateRequest
    {
        string UUID
        {
            get;
            set;
        }

        string ProductId
        {
            get;
            set;
        }

        string ProductVersion
        {
            get;
            set;
        }

        int ProductBuild
        {
            get;
            set;
        }
    }
}
