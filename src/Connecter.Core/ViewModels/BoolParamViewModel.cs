/*
 * Created by ParamViewModelFactory for ParamType.Bool descriptors; all behavior comes from
 * ParamViewModelBase<bool>.
 */
namespace Connecter.ViewModels
{
    public class BoolParamViewModel : ParamViewModelBase<bool>
    {
        public BoolParamViewModel(IParameterSet paramSet, ParameterDescriptor descriptor)
            : base(paramSet, descriptor)
        {
        }
    }
}
