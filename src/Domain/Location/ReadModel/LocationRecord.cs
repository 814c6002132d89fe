using B3.Data.Core;
using B3.Data.Core.Dictionaries;
using B3.Data.Core.DapperContrib;
using Inventory.Core.Configuration;
using Newtonsoft.Json;

namespace Inventory.Core.Domain.Location.ReadModel;

/// <summary>
/// This is the read model of a location. Equality and the hash code depend only on ID, so two
/// records with the same ID are equal even if their other fields differ.
/// </summary>
public class LocationRecord : PersistableEntity, IEquatable<LocationRecord>
{
  /// <summary>
  /// The aggregate identifier for the location (it is also the key)
  /// </summary>
  [JsonIgnore]
  public Guid ID
  {
    get => _id;
    set => _id = value;
  }
  public string LocationName { get; set; }

  /// <summary>
  /// The location name
  /// </summary>
  [JsonIgnore]
  protected override Func<string> FriendlyIDFunc => () => LocationName;

  /// <summary>
  /// Determines if automated vendor orders are enabled, which involves
  /// assuming all vendor orders will be placed without manual intervention.
  /// </summary>
  public bool IsAutomatedVendorOrdersEnabled
  {
    // This is derived from the notification mode and cannot be set directly. Only ByLocation
    // counts as automated.
    get => VendorOrderNotificationMode == VendorOrderNotificationModes.ByLocation;
  }
  /// <summary>
  /// A TimeZoneInfo.Id value (similar to a TimeZoneInfo.Id)
  /// </summary>
  public string TimeZone { get; set; }

  /// <summary>
  /// The column name includes a mapping suffix. MapLocationFromRawData reads the same key.
  /// </summary>
  [ColumnMap(Constants.VendorOrderNotificationModeColumnName)]
  public VendorOrderNotificationModes VendorOrderNotificationMode { get; set; }

  public LocationRecord() { }
  public LocationRecord(Guid id, string name)
  {
    ID = id;
    LocationName = name;
  }


  public override string ToString()
  {
    // If the name is null, the GUID is shown instead.
    return LocationName ?? ID.ToString();
  }

  public bool Equals(LocationRecord? other)
  {
    if (other is null) return false;
    if (ReferenceEquals(this, other)) return true;
    return ID == other?.ID;
  }

  public override bool Equals(object? obj)
  {
    if (obj is null) return false;
    if (ReferenceEquals(this, obj)) return true;
    if (obj.GetType() != GetType()) return false;
    return Equals((LocationRecord)obj);
  }

  public override int GetHashCode() => ID.GetHashCode();

  public static bool operator ==(LocationRecord? left, LocationRecord? right)
  {
    if (left is null)
      return right is null;
    return left.Equals(right);
  }

  public static bool operator !=(LocationRecord? left, LocationRecord? right)
  {
    return !(left == right);
  }


  /// <summary>
  /// A missing _id is mapped to Guid.Empty rather than raising an error.
  /// </summary>
  public static LocationRecord MapLocationFromRawData(Dictionary<string, object> locationRaw)
  {
    return new LocationRecord
    {
      ID = locationRaw.GetSafeGuidValue("_id") ?? Guid.Empty,
      LocationName = locationRaw.GetSafeStringValue("LocationName"),
      VendorOrderNotificationMode = locationRaw.GetSafeEnumValue<VendorOrderNotificationModes>(Constants.VendorOrderNotificationModeColumnName),
      TimeZone = locationRaw.GetSafeStringValue("TimeZone")
    };
  }
}
