// The git branch this build was made from.
public static class Branch
{
    public static GitBranch gitBranch = GitBranch.Release;
}
