/// <summary>
/// Three modes an IAPScreenMode value can take: Categories, Gold or Cash.
/// </summary>
public enum IAPScreenMode
{
  Categories,
  Gold,
  Cash,
}
