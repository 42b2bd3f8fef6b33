/*
 * Treats two playback view models as the same signal when their materials share IP address, port,
 * channel, login name and password. Null view models or materials throw instead of comparing
 * unequal. The hash XORs the first four of those fields and leaves out the password. This stays
 * consistent with Equals, because equal items always share those four fields.
 */
namespace VALNOTEC.Client.Views;

/// <see cref="HikMaterial"/> 海康回放信号比较器
public class HikPlaybackMaterialSignalEqualityComparer : EqualityComparer<HikPlaybackMaterialViewModel>
{
    public override bool Equals(HikPlaybackMaterialViewModel? x, HikPlaybackMaterialViewModel? y)
    {
        if (x == null)
        {
            throw new ArgumentNullException(nameof(x));
        }

        if (y == null)
        {
            throw new ArgumentNullException(nameof(y));
        }

        var xm = x.Material ?? throw new NullReferenceException("x设备回放信号缺失");
        var ym = y.Material ?? throw new NullReferenceException("y设备回放信号缺失");

        // All five fields must match; in particular, the same device with a different password
        // counts as a different signal.
        return xm.IPAddress == ym.IPAddress &&
               xm.Port == ym.Port &&
               xm.Channel == ym.Channel &&
               xm.LoginName == ym.LoginName &&
               xm.LoginPwd == ym.LoginPwd;
    }

    public override int GetHashCode(HikPlaybackMaterialViewModel obj)
    {
        var m = obj.Material ?? throw new NullReferenceException("设备回放信号缺失");

        return m.IPAddress.GetHashCode() ^
               m.Port.GetHashCode() ^
               m.Channel.GetHashCode() ^
               m.LoginName.GetHashCode();
    }
}
