using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests
{
    public class DemoFormTests
    {
        [Fact]
        public void TheDemoFormIsCreatedAndShownWithItsButtonsAndTextBoxes()
        {
            int buttons = 0, textBoxes = 0;
            bool shown = false;
            Thread ui = new Thread(() =>
            {
                using (Form form = new MiniSmartII_Simple_Demo.MiniSmartII_Simple_Demo())
                {
                    form.Shown += (s, e) => { shown = form.Visible; form.Close(); };
                    buttons = form.Controls.OfType<Button>().Count();
                    textBoxes = form.Controls.OfType<TextBox>().Count();
                    Application.Run(form);
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000));
            Assert.True(shown);
            Assert.Equal(12, buttons);
            Assert.Equal(3, textBoxes);
        }
    }
}
