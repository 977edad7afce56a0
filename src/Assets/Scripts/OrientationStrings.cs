/// <summary>
/// An empty internal class that declares no members.
/// </summary>
internal class OrientationStrings {
}
