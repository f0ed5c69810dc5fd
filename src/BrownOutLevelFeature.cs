/*
 * Reads and writes a single brown-out level byte for a node. A read fetches one byte at address
 * 0x04 of the feature memory bank and hands it to CacheBrownOutValue. A write sends a command
 * entry to the controls command bank and does not touch the feature bank.
 */
using System;
using System.Collections.Generic;
using CommLayer.v0_1.Commands;
using CommLayerInterface;
using NetworkLayout;
using Utility;

internal class BrownOutLevelFeature : TouchAndDimScript
{
    protected const ushort FEATURE_MB = 0x6411;
    protected const ushort CONTROLS_CMD_MB = 0x6402;
    protected const byte TOUCH_AND_DIM_CMD = 0x75;

    protected const byte BROWN_OUT_LEVEL_ADDR = 0x04;

    public BrownOutLevelFeature(CommLayer.ICommunicationManager commManager)
        : base(commManager)
    {

    }

    protected override void ReadBrownOutLevel(NetworkNode node)
    {
        ReadMemoryBank(FEATURE_MB, BROWN_OUT_LEVEL_ADDR, 0x01, OnBrownOutLevelRead, node);
    }

    public override List<UInt16> UsedMemoryBanks()
    {
        return new List<UInt16> { FEATURE_MB };
    }

    protected override void OnBrownOutWrite(int brownOutLevel, NetworkNode node)
    {
        byte[] writeData = new byte[2];
        // Only the low byte of the level is sent, and the second payload byte is always zero.
        writeData[0] = (byte) brownOutLevel;
        writeData[1] = 0x00;
        WriteCommandEntry(CONTROLS_CMD_MB, TOUCH_AND_DIM_CMD, writeData, node, true);
    }

    protected void OnBrownOutLevelRead(CommLayerInterface.CommunicationMessage message)
    {
        CacheBrownOutValue(message.Data[0]);
    }
}
