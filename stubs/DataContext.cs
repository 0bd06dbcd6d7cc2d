// Stand-in for the platform's data contexts (JetBrains.Application.DataContext): named data constants, and contexts
// that answer them through the data rules registered for a lifetime, on the focused control or at a screen point.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.Components;
using JetBrains.DataFlow;

namespace JetBrains.Application.DataContext
{
  public class DataConstant<T>
  {
    public DataConstant(string name) { Name = name; }
    public string Name { get; private set; }
    public override string ToString() { return Name; }
  }

  public interface IDataContext
  {
    /// <summary>The control the context was created on; null where no control has the focus.</summary>
    Control Control { get; }
    T GetData<T>(DataConstant<T> constant);
  }

  [ShellComponent]
  public class DataContexts
  {
    private readonly List<KeyValuePair<object, Func<IDataContext, object>>> myRules = new List<KeyValuePair<object, Func<IDataContext, object>>>();

    /// <summary>Answers <paramref name="constant"/> with <paramref name="rule"/> while the lifetime lasts; a later rule is asked first.</summary>
    public void RegisterDataRule<T>(Lifetime lifetime, string name, DataConstant<T> constant, Func<IDataContext, object> rule)
    {
      var entry = new KeyValuePair<object, Func<IDataContext, object>>(constant, rule);
      myRules.Add(entry);
      lifetime.AddAction(() => myRules.Remove(entry));
    }

    public IDataContext CreateOnActiveControl(Lifetime lifetime)
    {
      return new Context(this, FocusedControl());
    }

    /// <summary>A context on the innermost control of the active form at the point.</summary>
    public IDataContext CreateAtScreenPoint(Lifetime lifetime, System.Windows.Point point)
    {
      var screenPoint = new System.Drawing.Point((int) point.X, (int) point.Y);
      Control control = ActiveForm();
      for (var child = control; child != null; child = child.GetChildAtPoint(child.PointToClient(screenPoint)))
        control = child;
      return new Context(this, control);
    }

    /// <summary>Without a window manager (under Xvfb) no form is reported active: the form holding the focus stands for it.</summary>
    private static Form ActiveForm()
    {
      return Form.ActiveForm ?? System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.ContainsFocus);
    }

    private static Control FocusedControl()
    {
      Control control = ActiveForm();
      var container = control as ContainerControl;
      while (container != null && container.ActiveControl != null)
      {
        control = container.ActiveControl;
        container = control as ContainerControl;
      }
      return control;
    }

    private sealed class Context : IDataContext
    {
      private readonly DataContexts myOwner;

      public Context(DataContexts owner, Control control) { myOwner = owner; Control = control; }

      public Control Control { get; private set; }

      public T GetData<T>(DataConstant<T> constant)
      {
        foreach (var rule in myOwner.myRules.Where(r => r.Key == constant).Reverse().ToList())
        {
          var value = rule.Value(this);
          if (value != null) return (T) value;
        }
        return default(T);
      }
    }
  }

  public static class DataContextComponents
  {
    public static T GetComponent<T>(this IDataContext context) where T : class { return ComponentContainer.Current.GetComponent<T>(); }
    public static T TryGetComponent<T>(this IDataContext context) where T : class { return ComponentContainer.Current.TryGetComponent<T>(); }
  }
}
