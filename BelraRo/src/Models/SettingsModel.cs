/*
 * Holds one bindable settings row: a title, a section name, disclosure and switch flags, the
 * switch state and a command. Every setter compares the new value with the stored one and returns
 * early when they match, so PropertyChanged fires only on a real change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace BelraRo.Models;

public class SettingsModel : INotifyPropertyChanged
{
	private string title;
	private string sections;
	private bool disclosureVisibile;
	private bool isSwitchControl;
	private ICommand switchValueChanged;

	public string Title
	{
		get => title;
		set
		{
			// string.Equals compares ordinally and treats two nulls as equal, so assigning null to
			// an already-null title raises nothing.
			if (string.Equals(title, value))
			{
				return;
			}
			title = value;
			OnPropertyChanged();
		}
	}

	public string Sections
	{
		get => sections;
		set
		{
			if (string.Equals(sections, value))
			{
				return;
			}
			sections = value;
			OnPropertyChanged();
		}
	}

	public bool DisclosureVisibile
	{
		get => disclosureVisibile;
		set
		{
			if (disclosureVisibile == value)
			{
				return;
			}
			disclosureVisibile = value;
			OnPropertyChanged();
		}
	}

	public bool IsSwitchControl
	{
		get => isSwitchControl;
		set
		{
			if (isSwitchControl == value)
			{
				return;
			}
			isSwitchControl = value;
			OnPropertyChanged();
		}
	}

    private bool _isSwitchSelected;
    public bool IsSwitchSelected
    {
        get => _isSwitchSelected;
        set
        {
            if (_isSwitchSelected == value)
                return;

            _isSwitchSelected = value;
            OnPropertyChanged();
        }
    }

	public ICommand SwitchValueChanged
	{
		get => switchValueChanged;
		set
		{
			// object.Equals treats null and null as equal, and counts a different command instance
			// as a change unless its type overrides Equals.
			if (Equals(switchValueChanged, value))
			{
				return;
			}
			switchValueChanged = value;
			OnPropertyChanged();
		}
	}

	#region INotifyPropertyChanged
	public event PropertyChangedEventHandler PropertyChanged;
	/// <summary>
	/// CallerMemberName supplies the calling setter's property name, such as "Title". The
	/// null-conditional call skips raising when no handler is attached.
	/// </summary>
	void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	#endregion
}
