/// <summary>
/// Branches a build can be marked with; Branch.gitBranch holds one.
/// </summary>
public enum GitBranch
{
    Develop = 0,
    Release = 1,
    Master = 2
}
