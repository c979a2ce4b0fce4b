using System;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.Json;

/// <summary>
/// A serializable entity used to transfer this kind of data via Json.
/// </summary>
public class JsonDiagnostics
{
    /// <summary>
    /// A payload without ProcessorUsage yields zero here. With default System.Text.Json options,
    /// NaN or infinity cannot be written and would make serialization throw.
    /// </summary>
    private float m_processorUsage = 0.0f;

    /// <summary>
    /// A serializable property of type <see cref="float"/>.
    /// This property is json serializable.
    /// </summary>
    public float ProcessorUsage
    {
        get { return m_processorUsage; }
        set { m_processorUsage = value; }
    }

    /// <summary>
    /// A long, so values above int.MaxValue fit. An omitted field reads as zero.
    /// </summary>
    private long m_memoryUsage = 0;

    /// <summary>
    /// A serializable property of type <see cref="long"/>.
    /// This property is json serializable.
    /// </summary>
    public long MemoryUsage
    {
        get { return m_memoryUsage; }
        set { m_memoryUsage = value; }
    }

    /// <summary>
    /// Object of diagnostics properties used to transfer via json.
    /// </summary>
    public JsonDiagnostics()
    { }

    /// <summary>
    /// Object of diagnostics properties used to transfer via json.
    /// </summary>
    /// <param name="processorUsage">The <see cref="float"/> whom should be transfered via json.</param>
    /// <param name="memoryUsage">The <see cref="long"/> whom should be transfered via json.</param>
    public JsonDiagnostics(float processorUsage, long memoryUsage)
    {
        // Both values are stored without any range check.
        m_processorUsage = processorUsage;
        m_memoryUsage = memoryUsage;
    }
}
