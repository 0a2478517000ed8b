using EvleVik.BLE.Devices;
using EvleVik.Features.Home.ViewModels;

namespace EvleVik.ViewModels;

/// <summary>
/// This class is used ONLY for design-time support.
/// This is NOT used at run-time.
/// </summary>
sealed class DesignTimeViewModelLocator
{
    /// <summary>
    /// Every property returns null; they exist only so the designer can resolve binding types.
    /// </summary>
    public static DebugPageViewModel DebugPageViewModel => default;

    public static HomeViewModel HomeViewModel => default;

    public static DeviceMenuViewModel DeviceMenuViewModel => default;

    public static CompassViewModel CompassViewModel => default;

    public static PrivacyPolicyViewModel PrivacyPolicyViewModel => default;
}

/// <summary>
/// Same pattern for BLE device types, which live outside the view model namespace.
/// </summary>
sealed class DesignTimeLocator
{
    public static IBleDevice IBleDevice => default;

    public static BLE.Devices.CallHear CallHear => default;
}
