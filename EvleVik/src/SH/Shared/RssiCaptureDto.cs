using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using SH.Shared.Dto;

namespace SH.Shared
{
/// <summary>
/// Bindable beacon reading; each setter raises PropertyChanged only when the value actually
/// changes, so re-assigning the same value does not refresh bound views.
/// </summary>
public class RssiCaptureDto : INotifyPropertyChanged
{
public virtual event PropertyChangedEventHandler PropertyChanged;
private Guid _captureGuid;

public virtual Guid CaptureGuid
{
get => _captureGuid;
set
{
if (_captureGuid == value) return;
_captureGuid = value;
OnPropertyChanged();
}
}

private string _deviceIdentifier;

public virtual string DeviceIdentifier
{
get => _deviceIdentifier;
set
{
if (string.Equals(_deviceIdentifier, value, StringComparison.Ordinal)) return;
_deviceIdentifier = value;
OnPropertyChanged();
}
}

private int _distance;

public virtual int Distance
{
get => _distance;
set
{
if (_distance == value) return;
_distance = value;
OnPropertyChanged();
}
}

private int _samples;

public virtual int Samples
{
get => _samples;
set
{
if (_samples == value) return;
_samples = value;
OnPropertyChanged();
}
}


private int? _medianRssi;

public virtual int? MedianRssi
{
get => _medianRssi;
set => _medianRssi = value;
}

private int? _modeRssi;

public virtual int? ModeRssi
{
get => _modeRssi;
set => _modeRssi = value;
}
private string _comment;

public virtual string Comment
{
get => _comment;
set
{
if (string.Equals(_comment, value, StringComparison.Ordinal)) return;
_comment = value;
OnPropertyChanged();
}
}

private List<RssiCaptureDto> _others;

public virtual List<RssiCaptureDto> Others
{
get => _others;
set => _others = value;
}

/// <summary>
/// CallerMemberName fills in the calling property's name, so setters can call this with no
/// argument.
/// </summary>
protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
{
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
}
}
