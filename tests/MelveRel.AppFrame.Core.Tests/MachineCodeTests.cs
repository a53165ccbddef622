/*
 * Checks that the machine code helper and the licence service report the same network address.
 */
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class MachineCodeTests
{
    [Fact]
    public void The_machine_code_shown_is_the_card_address_the_licence_service_sends()
    {
        Assert.Equal(LisenceService.GetMacAddress(), StringUtils.GetLocalMachineMac());
    }
}
