namespace Ixdalin.Brivavia.OpenInterface;

/// <summary>
/// Wireless slave unit address and name
/// </summary>
public struct TWls2Slave : IEquatable<TWls2Slave>
{
    private byte m_slaveAddress;
    /// <summary>
    /// A default value has a null name, so set SlaveName before using the value as a hash key.
    /// </summary>
    private string m_slaveName;

    /// <summary>
    /// The hardware address of the wireless slave unit
    /// </summary>
    public byte SlaveAddress
    {
        get => m_slaveAddress;
        set => m_slaveAddress = value;
    }

    /// <summary>
    /// The full name of the wireless slave unit containing wireless master unit, wireless slave unit and wireless backup unit
    /// </summary>
    public string SlaveName
    {
        get => m_slaveName;
        set => m_slaveName = value;
    }

    public override bool Equals(object? obj)
    {
        var flag = false;

        if (obj is TWls2Slave wls2Slave)
        {
            flag = Equals(wls2Slave);
        }

        return flag;
    }


    public override int GetHashCode()
    {
        // The hash ignores case while Equals doesn't, so equal values always hash alike. Names
        // differing only in case collide but compare unequal.
        return m_slaveAddress ^ m_slaveName.GetHashCode(StringComparison.OrdinalIgnoreCase);
    }

    public static bool operator ==(TWls2Slave left, TWls2Slave right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(TWls2Slave left, TWls2Slave right)
    {
        return !(left == right);
    }

    public bool Equals(TWls2Slave other)
    {
        // The name is compared ordinally and case-sensitively, and the address must match exactly.
        return m_slaveName == other.m_slaveName && m_slaveAddress == other.m_slaveAddress;
    }
}
