namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    /// <summary>
    /// Effect that offers the player a decision choice; its choices are storylets.
    /// </summary>
    interface IDecisionChoiceEffect : IStoryNodeEffect, IStoryContainingEffect
    {
    }
}
