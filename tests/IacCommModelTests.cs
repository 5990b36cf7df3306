/*
 * xUnit tests of IacCommModel run with no server. They cover choosing the instrument type by
 * number, taking data from the OnNewData callback, and losing the connection on a disconnect or
 * shutdown callback. The Changes helper records the name of each PropertyChanged raised after it
 * is attached, so a test can check which notifications a step raised and in what order.
 */
using System.Collections.Generic;
using GrasonStadler.PublicInterface;
using LorneNor;
using Xunit;

public class IacCommModelTests
{
    /// <summary>
    /// Only events raised after this call are recorded, so anything raised while the model was
    /// being constructed is not in the list.
    /// </summary>
    static List<string> Changes(IacCommModel model)
    {
        var changed = new List<string>();
        model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
        return changed;
    }

    [Fact]
    public void InstrumentTypeIsChosenByNumber()
    {
        var model = new IacCommModel();
        var changed = Changes(model);

        model.InstrumentTypeTypeSelect(2);
        Assert.Equal(GsiInstruments.IAC, model.InstrumentTypeType);
        Assert.Equal(new[] { "InstrumentTypeType" }, changed);
        // Type number 3 is not defined, and the test expects the model to fall back to Audit.
        model.InstrumentTypeTypeSelect(3);
        Assert.Equal(GsiInstruments.Audit, model.InstrumentTypeType);

        Assert.Equal("Audit", model.GetInstrumentTypeTypeAsStringByTypeNum(1));
        Assert.Equal("IAC", model.GetInstrumentTypeTypeAsStringByTypeNum(2));
        // Number 0 is expected to give an empty name rather than throw.
        Assert.Equal("", model.GetInstrumentTypeTypeAsStringByTypeNum(0));
    }

    [Fact]
    public void NewDataIsShownUntilCleared()
    {
        var model = new IacCommModel();
        var changed = Changes(model);

        model.OnNewData("<session/>", GsiInstruments.IAC);
        Assert.Equal("<session/>", model.XmlDataString);
        // "<session/>" has 10 characters, so the length is 10 and its text form is "10".
        Assert.Equal(10, model.XmlDataStringLength);
        Assert.Equal("10", model.XmlDataStringLengthAsString);
        // The order is fixed: the data first, then its length, then the length as text.
        Assert.Equal(new[] { "XmlDataString", "XmlDataStringLength", "XmlDataStringLengthAsString" }, changed);

        model.OnClearCommandExecute();
        Assert.Equal("", model.XmlDataString);
        Assert.Equal(0, model.XmlDataStringLength);
    }

    [Fact]
    public void CommandsFollowTheConnection()
    {
        var model = new IacCommModel();
        Assert.True(model.CanConnectExecute());
        Assert.False(model.CanCommandsExecute());

        // The connected state is set directly because no server is there to connect to.
        model.ConnectedState = true;
        model.OnDeviceDisconnected(GsiInstruments.Audit);
        Assert.False(model.ConnectedState);

        model.ConnectedState = true;
        model.OnServerShuttingDown();
        Assert.False(model.ConnectedState);
    }
}
