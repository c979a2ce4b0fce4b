namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System;
    using System.Text.Json;

    /// <summary>
    /// TypePlate class structure
    /// </summary>
    public class TypePlate
    {
        /// <summary>
        /// Default constructor for automatic deserialization
        /// </summary>
        public TypePlate() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="typePlateType">The typeplate type</param>
        /// <param name="storeBrandId">The white label identifier</param>
        /// <param name="storeModelId">The store model identifier</param>
        /// <param name="storeSerialId">The store serial identifier</param>
        /// <param name="serialNumber">The serial number of the product</param>
        /// <param name="materialIndex">The material index of the product</param>
        /// <param name="materialNumber">The materialnumber of the product</param>
        /// <param name="typeCode">The product type code</param>
        public TypePlate(string typePlateType, string storeBrandId, string storeModelId, string storeSerialId, string serialNumber, string materialIndex, string materialNumber, string typeCode)
        {
            this.typePlateType = typePlateType;
            this.storeBrandId = storeBrandId;
            this.storeModelId = storeModelId;
            this.storeSerialId = storeSerialId;
            // storeSerialId and serialNumber are separate fields; nothing here copies one into the
            // other.
            this.serialNumber = serialNumber;
            this.materialIndex = materialIndex;
            this.materialNumber = materialNumber;
            this.typeCode = typeCode;
        }

        /// <summary>
        /// The typeplate type.
        /// </summary>
        public string? typePlateType { get; set; }

        /// <summary>
        /// The white label identifier.
        /// </summary>
        public string? storeBrandId { get; set; }

        /// <summary>
        /// Actually returns the same value as type code but becomes the broker id of the application.
        /// </summary>
        public string? storeModelId { get; set; }

        /// <summary>
        /// The serial number of the product.
        /// </summary>
        public string? storeSerialId { get; set; }

        /// <summary>
        /// The serial number of the product.
        /// </summary>
        public string? serialNumber { get; set; }

        /// <summary>
        /// The material index of the product.
        /// </summary>
        public string? materialIndex { get; set; }

        /// <summary>
        /// The materialnumber of the product.
        /// </summary>
        public string? materialNumber { get; set; }

        /// <summary>
        /// The product type code.
        /// </summary>
        public string? typeCode { get; set; }

        /// <summary>
        /// Parse the json string and extract the typ plate
        /// </summary>
        /// <param name="json">Json string</param>
        /// <param name="logger">Logger</param>
        /// <returns>Typ plate instance</returns>
        public static TypePlate? Parse(string json, ILogging? logger)
        {
            TypePlate? typePlate = null;
            // Null or empty input returns null without calling Deserialize, which throws
            // ArgumentNullException on null.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Every field is a string, so a numeric JSON value such as a serial number
                    // sent as 12345 throws JsonException and returns null. The sender must quote
                    // it.
                    typePlate = JsonSerializer.Deserialize<TypePlate?>(json);
                    if (null != typePlate)
                    {
                        // All eight fields are logged, serial numbers included, whenever debug
                        // logging is on.
                        logger?.LogDebug("TypePlate.Parse: {0} {1} {2} {3} {4} {5} {6} {7}", typePlate.typePlateType, typePlate.storeBrandId, typePlate.storeModelId, typePlate.storeSerialId,
                                                                                         typePlate.serialNumber, typePlate.materialIndex, typePlate.materialNumber, typePlate.typeCode);
                    }
                    else
                    {
                        logger?.LogDebug("TypePlate.Parse null == typePlate");
                    }
                }
                catch (JsonException)
                {
                    logger?.LogDebug("TypePlate.Parse JsonException");
                }
                catch (ArgumentException)
                {
                    logger?.LogDebug("TypePlate.Parse ArgumentException");
                }
                catch (InvalidOperationException)
                {
                    logger?.LogDebug("TypePlate.Parse InvalidOperationException");
                }
            }
            // Null covers a JSON null literal and every caught error. Keys match case-sensitively,
            // so a key like "SerialNumber" is ignored and the field stays null without failing.
            return typePlate;
        }
    }
}
