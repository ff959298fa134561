/*
 * Write-only flag that marks an object as a drop target.
 */
using System;

namespace RenneBex
{
    interface IDropTarget
    {
        Boolean IsDropTarget { set; }
    }
}
