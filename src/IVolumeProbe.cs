/*
 * Reports, through one method, whether a named volume is ready.
 */
using System;

public interface IVolumeProbe
{
    bool IsVolumeReady(String volumeName);
}
