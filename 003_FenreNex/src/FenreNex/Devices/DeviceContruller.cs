/*
 * Declares the kinds of image source devices, and a rotate and reset contract for scan views.
 */
namespace FenreNex.Devices
{
    public enum DeviceType
    {
        Unknown,
        Camera,
        FTP,
        Avision,
        Twain
    }
}

namespace FenreNex.Scan
{
    #region interface IRotateAngle
    public interface IRotateAngle
    {
        void RotateAngle();
        void ResetRotate();
    }
    #endregion
}
