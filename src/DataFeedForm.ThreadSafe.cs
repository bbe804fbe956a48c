/*
 * Adds one delegate type to the partial form class, taking a control, a property name and a value.
 */
using Microsoft.CSharp.RuntimeBinder;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;

namespace RenneBex
{
    public partial class DataFeedForm : Form
    {
        /// <summary>
        /// Control.Invoke accepts such a delegate and runs it on the thread that owns the control.
        /// </summary>
        private delegate void SetControlPropertyThreadSafeDelegate(Control control, string propertyName, object propertyValue);
    }
}
