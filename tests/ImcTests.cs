/*
 * Tests the card lifecycle of IMCControl by calling SetCardNum, FindPort, Open, SetCard1 and Close
 * in that order. The card object taken from GetAllIMC before Close is checked afterwards to report
 * itself closed.
 */
using DORVITRO.MotionControl.IMC;
using Xunit;

namespace DORVITRO.Tests
{
    public class ImcTests
    {
        /// <summary>
        /// Two cards found and opened, the chosen one moved first, all closed.
        /// </summary>
        [Fact]
        public void FindOpenChooseAndCloseCards()
        {
            var imc = new IMCControl();
            imc.SetCardNum(2);
            Assert.True(imc.FindPort());
            var names = imc.GetPort();
            Assert.Equal(2, names.Count);
            Assert.NotEqual(names[0], names[1]);

            Assert.True(imc.Open());
            Assert.True(imc.IsOpen());
            // Choosing the second name must put that card at index 0.
            imc.SetCard1(names[1]);
            Assert.Equal(names[1], imc.GetAllIMC()[0].PortName);

            var card = imc.GetAllIMC()[0];
            Assert.True(imc.Close());
            Assert.False(card.IsOpened());
            Assert.False(imc.IsOpen());
        }
    }
}
