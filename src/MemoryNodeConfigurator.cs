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
        return new List<ushort>() { (ushort)ConstantTable.eo( 9 ) };
    }

    protected override void SendLevelCommand( int activeLevel, int inactiveLevel, int polarity, NetworkNode node )
    {

        byte[] escNoData = new byte[ConstantTable.eo( 12 )];

        escNoData[ConstantTable.eo( 2 )] = (byte)( ( activeLevel >> ConstantTable.eo( 7 ) ) & ConstantTable.eo( 13 ) );
        escNoData[ConstantTable.eo( 0 )] = (byte)( activeLevel & ConstantTable.eo( 13 ) );
        escNoData[ConstantTable.eo( 3 )] = (byte)( ( inactiveLevel >> ConstantTable.eo( 7 ) ) & ConstantTable.eo( 13 ) );
        escNoData[ConstantTable.eo( 4 )] = (byte)( inactiveLevel & ConstantTable.eo( 13 ) );
        escNoData[ConstantTable.eo( 1 )] = (byte)polarity;

        UnlockMemoryBank( (ushort)ConstantTable.eo( 9 ), node );
        WriteMemoryBank( (ushort)ConstantTable.eo( 9 ), (byte)ConstantTable.eo( 1 ), escNoData, node );
        LockMemoryBank( (ushort)ConstantTable.eo( 9 ), node );
    }
}
