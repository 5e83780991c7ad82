// Stand-in for the maker's DG.Utils.IProgressIndicator: what long database work reports its progress to.
namespace DG.Utils
{
	public interface IProgressIndicator
	{
		void InitStage(int stageIndex, string stageLabel);
		void AdvanceStep(string stepText, int step);
	}
}
