/*
 * Sends a level setting to a network node by writing one memory bank. SendLevelCommand splits each
 * of the active and inactive levels by a shift and a mask into two bytes, and places them and the
 * polarity at indices read from ConstantTable. It then unlocks the bank, writes the buffer and
 * locks the bank again. UsedMemoryBanks reports that same bank number.
 */
using System.Collections.Generic;
using CommLayer;
using NetworkLayout;
using FeatureGenerics;

internal class MemoryNodeConfigurator : LineSwitchScript
{
    public MemoryNodeConfigurator( ICommunicationManager commManager ) : base( commManager )
    {
    }

    public override List<ushort> UsedMemoryBanks()
    {
        return new List<ushort>() { (ushort)ConstantTable.Get( 9 ) };
    }

    protected override void SendLevelCommand( int activeLevel, int inactiveLevel, int polarity, NetworkNode node )
    {

        byte[] data = new byte[ConstantTable.Get( 12 )];

        data[ConstantTable.Get( 2 )] = (byte)( ( activeLevel >> ConstantTable.Get( 7 ) ) & ConstantTable.Get( 13 ) );
        data[ConstantTable.Get( 0 )] = (byte)( activeLevel & ConstantTable.Get( 13 ) );
        data[ConstantTable.Get( 3 )] = (byte)( ( inactiveLevel >> ConstantTable.Get( 7 ) ) & ConstantTable.Get( 13 ) );
        data[ConstantTable.Get( 4 )] = (byte)( inactiveLevel & ConstantTable.Get( 13 ) );
        data[ConstantTable.Get( 1 )] = (byte)polarity;

        // The write happens between the unlock and lock calls on the same bank number.
        UnlockMemoryBank( (ushort)ConstantTable.Get( 9 ), node );
        WriteMemoryBank( (ushort)ConstantTable.Get( 9 ), (byte)ConstantTable.Get( 1 ), data, node );
        LockMemoryBank( (ushort)ConstantTable.Get( 9 ), node );
    }
}
