/*
 * Holds an optional Icon and disposes it in Dispose only when constructed with dispose set to
 * true, so a borrowed icon is left untouched.
 */
using System;
using System.Drawing;

public readonly struct DisposableIcon
    : IDisposable
{
    private readonly Icon? icon;
    private readonly bool disposeIcon;


    public Icon? Icon
    {
        get { return this.icon; }
    }


    public DisposableIcon(
        Icon? icon,
        bool dispose = false)
    {
        this.icon = icon;
        this.disposeIcon = dispose;
    }


    public void Dispose()
    {
        if (this.disposeIcon)
        {
            this.Icon?.Dispose();
        }
    }
}
