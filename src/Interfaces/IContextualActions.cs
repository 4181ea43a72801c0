/*
 * Supplies the MenuItem entries for the actions available in the implementer's context.
 */
using reddit_for_blind.Models;
using System.Collections.Generic;

namespace reddit_for_blind.Interfaces
{
    public interface IContextualActions
    {
        IEnumerable<MenuItem> GetContextualActions();
    }
}
