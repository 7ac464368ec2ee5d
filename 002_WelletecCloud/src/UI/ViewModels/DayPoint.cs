/*
 * Bindable pair of a date and a count. Each setter notifies only when the value actually changes,
 * and the constructor sets the fields without notifying.
 */
using System;
using ReactiveUI;

namespace Welletec.Cloud.UI.ViewModels;

public class DayPoint : ReactiveViewModel
{
    private DateTime _date;
    private long _count;

    public DayPoint(DateTime date, long count)
    {
        _date = date;
        _count = count;
    }

    public DateTime Date
    {
        get => _date;
        set => this.RaiseAndSetIfChanged(ref _date, value);
    }
    
    public long Count
    {
        get => _count;
        set => this.RaiseAndSetIfChanged(ref _count, value);
    }
}
