/*
 * Turns a TalentTree into a share code and back. Export writes the start node, total and used
 * points, the sorted unlocked nodes and the sorted attribute picks as fixed-width fields. Decode
 * checks the prefix and Base64, then Deserialize reads the same fields in the same order,
 * range-checks each one and builds the tree through TalentTree.RawData. Any failure returns null
 * together with an error key.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 天赋树专精代码的序列化器（分享/导入）。
/// <para>
/// 代码覆盖全部字段（含属性选择），不含校验码。
/// </para>
/// <para>
/// 协议为位域压缩："TT:" + Base64(bitstream)，<c>BitWriter</c> /
/// <c>BitReader</c> 为本文件私有实现。
/// </para>
/// </summary>
public static class TalentTreeSerializer
{
    public const string Prefix = "TT:";

    /// <summary>
    /// 13 bits hold up to 8191 and 7 bits up to 127, so the MAX_ values below are range checks
    /// inside what each field can carry.
    /// </summary>
    private const int BITS_NODE_ID = 13; // 0..5000
    private const int BITS_POINTS = 7; // 0..120
    private const int BITS_ATTR = 2; // AttributeType 枚举
    private const int MAX_NODE_ID = 5000;
    private const int MAX_POINTS = 120;
    private const int MAX_COUNT = 120;

    /// <summary>
    /// 导出专精代码。
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="tree"/> 为 null。</exception>
    public static string Export(TalentTree tree)
    {
        if (tree == null) throw new ArgumentNullException(nameof(tree));
        var w = new BitWriter();
        Serialize(tree, w);
        return Prefix + Convert.ToBase64String(w.ToArray());
    }

    /// <summary>
    /// 解码专精代码。
    /// </summary>
    /// <param name="code">专精代码。</param>
    /// <param name="errorMessage">失败时的错误键（本地化由调用方负责），成功为 null。</param>
    /// <returns>合法返回天赋树，否则 null。</returns>
    public static TalentTree Decode(string code, out string errorMessage)
    {
        errorMessage = null;
        if (string.IsNullOrWhiteSpace(code))
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        // Leading and trailing whitespace is dropped; the prefix match is ordinal, so a lowercase
        // "tt:" is rejected.
        code = code.Trim();
        if (!code.StartsWith(Prefix, StringComparison.Ordinal))
        {
            errorMessage = "ShareCodeFormatError";
            return null;
        }

        byte[] buf;
        try
        {
            buf = Convert.FromBase64String(code.Substring(Prefix.Length));
        }
        catch (FormatException)
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        return Deserialize(new BitReader(buf), out errorMessage);
    }

    private static void Serialize(TalentTree tree, BitWriter w)
    {
        // Field order here must match Deserialize exactly. Size example: two nodes and no picks
        // take 13+7+7+7+26+7 = 67 bits, padded to 9 bytes.
        w.Write(tree.StartNodeID, BITS_NODE_ID);
        w.Write(tree.TotalPoints, BITS_POINTS);
        w.Write(tree.TotalPointsUsed, BITS_POINTS);

        // 节点按升序写，保证导出逐字节确定
        var nodes = new List<int>(tree.UnlockedNodeIDs);
        nodes.Sort();
        w.Write(nodes.Count, BITS_POINTS);
        foreach (var nodeId in nodes)
            w.Write(nodeId, BITS_NODE_ID);

        var picks = new List<int>(tree.AttributePicks.Keys);
        picks.Sort();
        w.Write(picks.Count, BITS_POINTS);
        foreach (var nodeId in picks)
        {
            w.Write(nodeId, BITS_NODE_ID);
            w.Write((int)tree.AttributePicks[nodeId], BITS_ATTR);
        }
    }

    private static TalentTree Deserialize(BitReader r, out string errorMessage)
    {
        errorMessage = null;

        if (!r.TryRead(BITS_NODE_ID, out var startNodeId) ||
            !r.TryRead(BITS_POINTS, out var totalPoints) ||
            !r.TryRead(BITS_POINTS, out var totalPointsUsed))
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        // A 13-bit field can decode up to 8191, so node IDs above 5000 and points above 120 are
        // refused.
        if (startNodeId > MAX_NODE_ID || totalPoints > MAX_POINTS || totalPointsUsed > MAX_POINTS)
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        // Up to MAX_COUNT + 1, that is 121, unlocked nodes are accepted, one more than the limit
        // on picks.
        if (!r.TryRead(BITS_POINTS, out var nodeCount) || nodeCount < 0 || nodeCount > MAX_COUNT + 1)
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        var nodes = new List<int>(nodeCount);
        for (var i = 0; i < nodeCount; i++)
        {
            if (!r.TryRead(BITS_NODE_ID, out var nodeId) || nodeId > MAX_NODE_ID)
            {
                errorMessage = "ShareCodeError";
                return null;
            }

            nodes.Add(nodeId);
        }

        if (!r.TryRead(BITS_POINTS, out var pickCount) || pickCount < 0 || pickCount > MAX_COUNT)
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        var picks = new Dictionary<int, AttributeType>(pickCount);
        for (var i = 0; i < pickCount; i++)
        {
            if (!r.TryRead(BITS_NODE_ID, out var nodeId) ||
                !r.TryRead(BITS_ATTR, out var attr) || nodeId > MAX_NODE_ID)
            {
                errorMessage = "ShareCodeError";
                return null;
            }

            // The 2-bit value ranges from 0 to 3; only values that name an AttributeType member
            // pass.
            if (!Enum.IsDefined(typeof(AttributeType), attr))
            {
                errorMessage = "ShareCodeError";
                return null;
            }

            // If a node ID is repeated in the stream, the last pick for it is kept.
            picks[nodeId] = (AttributeType)attr;
        }

        // Bits after the last pick, such as the writer's zero padding, are ignored.
        return new TalentTree(new TalentTree.RawData
        {
            StartNodeID = startNodeId,
            TotalPoints = totalPoints,
            TotalPointsUsed = totalPointsUsed,
            UnlockedNodeIDs = nodes,
            AttributePicks = picks,
        });
    }

    // ==================== 位域读写（私有） ====================

    /// <summary>
    /// 逐位累加器，MSB 优先写入。
    /// </summary>
    private sealed class BitWriter
    {
        /// <summary>
        /// _cur gathers the bits of the byte in progress and _bits counts them; each full byte
        /// moves to _buf.
        /// </summary>
        private readonly List<byte> _buf = new List<byte>();
        private int _cur;
        private int _bits;

        public void Write(int value, int bitCount)
        {
            // Only the low bitCount bits of value are written, highest first: Write(5, 3) pushes
            // 1, 0, 1, and 130 written in 7 bits reads back as 2.
            for (var i = bitCount - 1; i >= 0; i--)
            {
                _cur = (_cur << 1) | ((value >> i) & 1);
                if (++_bits == 8)
                {
                    _buf.Add((byte)_cur);
                    _cur = 0;
                    _bits = 0;
                }
            }
        }

        public byte[] ToArray()
        {
            // Pads the last partial byte with zero bits on the right: three pending bits 101
            // become 10100000.
            if (_bits > 0)
                _buf.Add((byte)(_cur << (8 - _bits)));
            return _buf.ToArray();
        }
    }

    /// <summary>
    /// 逐位读取器，与 <see cref="BitWriter"/> 互逆。
    /// </summary>
    private sealed class BitReader
    {
        private readonly byte[] _buf;
        private int _bytePos;
        /// <summary>
        /// Starts at bit 7 so reading goes most significant bit first, mirroring BitWriter.
        /// </summary>
        private int _bitPos = 7;

        public BitReader(byte[] buf)
        {
            _buf = buf;
        }

        public bool TryRead(int bitCount, out int value)
        {
            value = 0;
            for (var i = 0; i < bitCount; i++)
            {
                // Running out of bytes partway through a field returns false, leaving value only
                // partly read.
                if (_bytePos >= _buf.Length)
                    return false;
                value = (value << 1) | ((_buf[_bytePos] >> _bitPos) & 1);
                if (--_bitPos < 0)
                {
                    _bitPos = 7;
                    _bytePos++;
                }
            }

            return true;
        }
    }
}
