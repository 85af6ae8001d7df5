/*
 * An empty serializable Eto Forms window class that adds nothing to Form itself.
 */
using System;
using System.Runtime.CompilerServices;
using Eto.Forms;

namespace EtoApp
{  
    [Serializable]
    public class MainForm : Form
    {
    }
}
