/*
 * Defines fixed binary layouts and request codes. PackageInfoBuffer is thirty 16-bit fields and a
 * 32-bit tail, 64 bytes in sequence. PacketHeader holds versions, a length, two reserved words and
 * a count in 20 bytes. AgentRequestType numbers the request kinds, and ProcessHierarchyController
 * reports ProcessHierarchyRequst in its messages.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct PackageInfoBuffer
{
    public UInt16 Part01;
    public UInt16 Part02;
    public UInt16 Part03;
    public UInt16 Part04;
    public UInt16 Part05;
    public UInt16 Part06;
    public UInt16 Part07;
    public UInt16 Part08;
    public UInt16 Part09;
    public UInt16 Part10;
    public UInt16 Part11;
    public UInt16 Part12;
    public UInt16 Part13;
    public UInt16 Part14;
    public UInt16 Part15;
    public UInt16 Part16;
    public UInt16 Part17;
    public UInt16 Part18;
    public UInt16 Part19;
    public UInt16 Part20;
    public UInt16 Part21;
    public UInt16 Part22;
    public UInt16 Part23;
    public UInt16 Part24;
    public UInt16 Part25;
    public UInt16 Part26;
    public UInt16 Part27;
    public UInt16 Part28;
    public UInt16 Part29;
    public UInt16 Part30;
    public UInt32 Tail;
}

/// <summary>
/// Without a StructLayout attribute a C# struct still defaults to sequential layout, so the field
/// order here is the marshaled order.
/// </summary>
public struct PacketHeader
{
    public UInt16 MajorVersion;
    public UInt16 MinorVersion;
    public UInt32 Length;
    public UInt32 Reserved1;
    public UInt32 Reserved2;
    public UInt16 Count;
    public UInt16 Padding;
}

public enum AgentRequestType : int
{
    ApplProcessElevationRequest = 1,
    SelfElevationRequest = 2,
    ProcessHierarchyRequst = 8,
}
