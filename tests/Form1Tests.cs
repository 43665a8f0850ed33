/*
 * These tests drive Form1 through OpenFile and a simulated F5 key press. They read the form's
 * private list boxes by reflection to see what was filled.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NBA2K12TEXTUREEDITOR;
using Xunit;

namespace Tests
{
    public class Form1Tests
    {
        private static T Field<T>(Form1 form, string name)
        {
            // GetField returns null for a wrong name, so a misspelt field fails here with a
            // NullReferenceException.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void OpenFillsTheImageAndMeshLists()
        {
            using (Form1 form = new Form1())
            {
                form.OpenFile(IffBuilder.Sample().Write(true));
                Assert.Equal(3, Field<ListBox>(form, "listBoxImages").Items.Count);
                // The mesh entry is the chunk id 0x0C0C as eight hex digits.
                Assert.Equal("00000C0C", Field<ListBox>(form, "listBoxMeshes").Items[0]);
            }
        }

        /// <summary>
        /// Presses F5 on a button: the key goes to the button, and the form previews it.
        /// </summary>
        private static void PressF5(Form1 form)
        {
            Button button = Field<Button>(form, "buttonExportMesh");
            // 0x0100 is WM_KEYDOWN, which is sent to the button's handle rather than the form's.
            Message m = Message.Create(button.Handle, 0x0100, (IntPtr)Keys.F5, IntPtr.Zero);
            object[] args = { m };
            // ProcessKeyMessage is protected, so it is reached through reflection.
            typeof(Control).GetMethod("ProcessKeyMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, args);
        }

        [Fact]
        public void F5RefillsTheMeshListOnlyWithAnArchiveOpen()
        {
            using (Form1 form = new Form1())
            {
                ListBox meshes = Field<ListBox>(form, "listBoxMeshes");
                PressF5(form);
                // With no archive open, F5 must leave the list empty.
                Assert.Empty(meshes.Items);
                form.OpenFile(IffBuilder.Sample().Write(true));
                // The list is cleared first, so the next check shows that F5 refilled it rather
                // than leaving OpenFile's entries in place.
                meshes.Items.Clear();
                PressF5(form);
                Assert.Equal(new object[] { "00000C0C" }, meshes.Items.Cast<object>());
            }
        }
    }
}
