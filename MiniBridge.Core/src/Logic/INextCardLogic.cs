/*
 * Contract for choosing the card a hand plays next in a round.
 */
namespace MiniBridge.Core.Logic
{
    public interface INextCardLogic
    {
		Model.Card NextCard(Model.Hand h, Model.Round r);
    }
}
