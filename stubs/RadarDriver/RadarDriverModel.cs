// Stands in for the native radar driver's model types (the fire-control radar model and its
// input/output blocks) that 028's RadarLibrary holds pointers to. The radar device and its driver
// DLL are not on this machine; these are plain unmanaged structs so the wrapper's pointers compile
// and the wrapper can run without the device.

public struct FireCtrlRdrModel
{
}

public struct SRdrInputInfo
{
}

public struct SRdrOutputInfo
{
}

public struct SMissileOutputInfo
{
}
