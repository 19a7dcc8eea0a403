// Stand-in for the game toolkit's game-criteria variables: what a variable is scoped to and how a value is applied to it.
namespace Fennelia.Utilities.Criteria
{
    public enum GameCriteriaVariableType
    {
        Team
    }

    public enum GameCriteriaVariableOperator
    {
        Set
    }
}
