using System.Reflection;
using System.Windows.Forms;
using NBA2K12TEXTUREEDITOR;
using Xunit;

namespace Tests
{
    public class Form1Tests
    {
        [Fact]
        public void OpenFillsTheImageAndMeshLists()
        {
            using (Form1 form = new Form1())
            {
                form.OpenFile(IffBuilder.Sample().Write(true));
                ListBox images = (ListBox)typeof(Form1).GetField("listBoxImages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                ListBox meshes = (ListBox)typeof(Form1).GetField("listBoxMeshes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Equal(3, images.Items.Count);
                Assert.Equal("00000C0C", meshes.Items[0]);
            }
        }
    }
}
