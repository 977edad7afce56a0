internal class OrientationStrings {
}
