/*
 * Created by ParamViewModelFactory for ParamType.Float descriptors; all behavior comes from
 * ParamViewModelBase<float>.
 */
namespace Connecter.ViewModels
{
    public class FloatParamViewModel : ParamViewModelBase<float>
    {
        public FloatParamViewModel(IParameterSet paramSet, ParameterDescriptor descriptor)
            : base(paramSet, descriptor)
        {
        }
    }
}
