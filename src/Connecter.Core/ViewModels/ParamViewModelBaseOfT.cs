/*
 * Wraps one parameter of a shared parameter set as a typed, bindable Value property that reads and
 * writes the set directly and re-raises Value when the set reports a change.
 */
using System;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
  public abstract class ParamViewModelBase<TValue> : ParamViewModelBase
  {
    public TValue Value
    {
      get
      {
        return mParamSet.GetValue<TValue>(mParamDescriptor);
      }
      set
      {
        try
        {
          mParamSet.SetValue(mParamDescriptor, value);
          OnPropertyChanged("Value");
        }
        catch (Exception e)
        {
          // A failed write is logged and swallowed, so no change to Value is announced.
          Log.Error(e, "Error while setting value for {0}", mParamDescriptor);
        }
      }
    }

    public ParamViewModelBase(IParameterSet paramSet, ParameterDescriptor descriptor) : base(paramSet, descriptor)
    {

    }

    protected override void OnParamValueChanged(object sender, ParamValueChangedEventArgs e)
    {
      OnPropertyChanged("Value");
    }
  }
}
