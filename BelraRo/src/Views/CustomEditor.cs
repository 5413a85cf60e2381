using System;using Xamarin.Forms;
namespace BelraRo.Views { public class CustomEditor: Editor { public CustomEditor() {} } }
