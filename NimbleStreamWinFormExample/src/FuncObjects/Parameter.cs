using System;

namespace NimbleStreamWinFormExample.FuncObjects
{
    /// <summary>
    /// One parameter of a function: the text shown at first (Default), the type its text must
    /// convert to, and the converted value that ApplyFunction reads (Current).
    /// </summary>
    public class Parameter
    {
        public string Name { get; set; }

        public string Default { get; set; }

        public string Description { get; set; }

        public Type Type { get; set; }

        public bool Optional { get; set; }

        public object Current { get; set; }
    }
}
