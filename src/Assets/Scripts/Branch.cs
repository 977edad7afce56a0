/// <summary>
/// Holds the build's branch as a GitBranch value, here Release.
/// </summary>
public static class Branch
{
    public static GitBranch gitBranch = GitBranch.Release;
}
