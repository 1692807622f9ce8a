/*
 * Provides static helpers for bit-level work on int, long and byte values: reading and writing bit
 * fields, funnel shifts that carry bits between neighbouring words, bit reversal, highest- and
 * lowest-set-bit search, integer square root, power and logarithm, non-negative and folded
 * remainders, unsigned comparison and conversion, and splitting numbers into bytes or ints and
 * packing them back. GetBitRange and SetBitRange find a mask's lowest set bit by reversing the
 * mask with BitExchange and applying Log2. Log is built on Sqrt. The sequence helpers treat an
 * IEnumerable of words as one multi-word number whose first element is least significant. BitShift
 * runs the single-word funnel shifts lazily across neighbouring pairs, and ToInt32/ToInt64 pack in
 * the same low-first order that GetBytes and GetInt32s produce when startsWithLower is true. The
 * class holds no fields other than constant masks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using PelsaVan.Text;

namespace PelsaVan
{
  public static class BitLogic
  {
    #region 常量

    /// <summary>
    /// SignBit64 isolates bit 63. Each HiMaskN/LoMaskN pair splits every 2N-bit group into its
    /// upper and lower N bits; for N = 4, every byte gets 0xF0 and 0x0F. BitExchange uses both
    /// masks of a pair to swap neighbouring groups. Log2 walks down the Hi masks and ZeroFromLowest
    /// walks down the Lo masks, halving the candidate range at each step.
    /// </summary>
    private const long SignBit64 = unchecked((long)0x80_00_00_00__00_00_00_00UL);
    private const long HiMask32 = unchecked((long)0xFF_FF_FF_FF__00_00_00_00UL);
    private const long LoMask32 = 0x00_00_00_00__FF_FF_FF_FFL;
    private const long HiMask16 = unchecked((long)0xFF_FF_00_00__FF_FF_00_00UL);
    private const long LoMask16 = 0x00_00_FF_FF__00_00_FF_FFL;
    private const long HiMask8 = unchecked((long)0xFF_00_FF_00__FF_00_FF_00UL);
    private const long LoMask8 = 0x00_FF_00_FF__00_FF_00_FFL;
    private const long HiMask4 = unchecked((long)0xF0_F0_F0_F0__F0_F0_F0_F0UL);
    private const long LoMask4 = 0x0F_0F_0F_0F__0F_0F_0F_0FL;
    private const long HiMask2 = unchecked((long)0xCC_CC_CC_CC__CC_CC_CC_CCUL);
    private const long LoMask2 = 0x33_33_33_33__33_33_33_33L;
    private const long HiMask1 = unchecked((long)0xAA_AA_AA_AA__AA_AA_AA_AAUL);
    private const long LoMask1 = 0x55_55_55_55__55_55_55_55L;

    #endregion

    #region 基础

    /// <summary><para>检查指定实例是否与当前实例相同。</para>注:为了调试方便, 一般程序中不要使用。</summary>
    /// <param name="objA">要比较的第一个对象。</param>
    /// <param name="objB">要比较的第二个对象。</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new bool Equals(object objA, object objB)
    {
      // Forwards to the static Object.Equals. The new modifier hides the inherited static member
      // so calls through BitLogic resolve here, and EditorBrowsable keeps it out of completion
      // lists.
      return Object.Equals(objA, objB);
    }

    /// <summary>确定指定的 Object 实例是否是相同的实例。</summary>
    /// <returns>如果 <paramref name="objA" /> 和 <paramref name="objB" /> 是相同的实例, 或者如果 <paramref name="objA" /> 和 <paramref name="objB" /> 都为 null, 则为 true; 否则为 false。</returns>
    /// <param name="objA">要比较的第一个对象。</param>
    /// <param name="objB">要比较的第二个对象。</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new bool ReferenceEquals(object objA, object objB)
    {
      // Forwards to Object.ReferenceEquals, which is true only when both arguments are the same
      // instance or both are null.
      return Object.ReferenceEquals(objA, objB);
    }

    #endregion

    #region 位操作

    #region 获取和设置

    #region 32 位操作

    /// <summary>获取整数指定范围的位。</summary>
    /// <param name="data">原整数。</param>
    /// <param name="mask">位掩码。位掩码中为 1 的位表示原数据的对应位, 而在原数据的对应位上的值表示要从偏移处开始搜索的位。例如 00101100 表示从原值的右数第 2 位开始的位。</param>
    /// <param name="shift">搜索的偏移。</param>
    /// <returns>指定范围的位的值。</returns>
    public static int GetBit(int data, int mask, int shift)
    {
      // The mask is moved up to the field's position first, so the AND isolates exactly the field.
      // The right shift is arithmetic, so when the shifted mask covers bit 31 a set top bit makes
      // the result negative: GetBit(int.MinValue, 1, 31) is -1.
      mask <<= shift;
      int value = (data & mask) >> shift;
      return value;
    }

    /// <summary>设置整数指定范围的位的值。</summary>
    /// <param name="data">原整数。</param>
    /// <param name="mask">位掩码。位掩码中为 1 的位表示原数据的对应位, 而在原数据的对应位上的值表示要从偏移处开始搜索的位。例如 00101100 表示从原值的右数第 2 位开始的位。</param>
    /// <param name="shift">搜索的偏移。</param>
    /// <param name="value">要设置的值。超出范围的位将被省略。</param>
    /// <returns>指定范围的位被设置为指定值的结果。</returns>
    public static int SetBit(int data, int mask, int shift, int value)
    {
      // Clears the field, then ORs in the value shifted into place; masking the shifted value
      // drops any value bits wider than the field. Example: data 0b1111_0000, mask 0b11, shift 2,
      // value 0b110 gives field mask 0b1100, and value<<2 = 0b1_1000 is masked to 0b1000. The
      // result is 0b1111_1000.
      mask <<= shift;
      data &= ~mask;  // data = data and not mask
      data |= mask & (value << shift); // data = data or (mask and (value shl shift))
      return data;
    }

    /// <summary>获取整数指定范围的位。</summary>
    /// <param name="data">原整数。在除掩码外的所有位为 0 时有效, 不为 0 的位将被忽略。</param>
    /// <param name="shift">原整数的位偏移。</param>
    /// <returns>指定范围的位的值。</returns>
    public static bool GetBit(int data, int shift)
    {
      // Compares against zero rather than 1 because a read of bit 31 comes back as -1.
      return GetBit(data, 1, shift) != 0;
    }

    /// <summary>设置整数指定范围的位的值。</summary>
    /// <param name="data">原整数。</param>
    /// <param name="shift">原整数的位偏移。</param>
    /// <param name="value">要设置的值。</param>
    /// <returns>指定范围的位被设置为指定值的结果。</returns>
    public static int SetBit(int data, int shift, bool value)
    {
      // true passes all ones (-1), which SetBit masks down to the single bit at shift; false
      // passes 0, which clears that bit.
      return SetBit(data, 1, shift, value ? (-1) : 0);
    }

    /// <summary>获取整数指定范围的位。</summary>
    /// <param name="data">原整数。</param>
    /// <param name="mask">位掩码。为了指定位域, 位掩码可能连续, 但基本上要符合获取的结果数据不为 0 的特征。</param>
    /// <returns>指定范围的位重新映射到以 0 为偏移量开始的情况。</returns>
    public static int GetBitRange(int data, int mask)
    {
      // After reversal, the mask's highest set bit sits at 31 minus the mask's lowest set bit, so
      // 31 - Log2 recovers that lowest bit as the shift. Example: mask 0x0F00 reverses to a top
      // bit of 23, giving shift 8, so the call reads (data & 0x0F00) >> 8. mask >> shift can
      // sign-extend when bit 31 is set, but GetBit shifts it back left and pushes those copies
      // out. A zero mask gives shift 31 and result 0.
      int shift = 31 - BitLogic.Log2(BitLogic.BitExchange(mask));
      return GetBit(data, mask >> shift, shift);
    }

    /// <summary>设置整数指定范围的位的值。</summary>
    /// <param name="data">原整数。</param>
    /// <param name="mask">位掩码。为了指定位域, 位掩码可能连续, 但基本上要符合获取的结果数据不为 0 的特征。</param>
    /// <param name="value">要设置的值。从 0 开始重新映射的位偏移。</param>
    /// <returns>指定范围的位被设置为指定值的结果。</returns>
    public static int SetBitRange(int data, int mask, int value)
    {
      // Uses the same shift derivation as GetBitRange. value counts from bit 0 and is placed under
      // the mask, with bits beyond the field dropped. Example: mask 0x00F0 with value 0x1A writes
      // only 0xA into bits 4 to 7.
      int shift = 31 - BitLogic.Log2(BitLogic.BitExchange(mask));
      return SetBit(data, mask >> shift, shift, value);
    }

    #endregion

    #endregion

    #region 位求模

    /// <summary><para>以按位操作的方式求 <paramref name="x" /> % <paramref name="root" /> 的值。</para><para>当余数小于 0 时, 等于余数加上倍数, 是保持余数为非负的求模算法。</para></summary>
    /// <param name="root">位求模的除数。按位存储。</param>
    /// <param name="x">位求模的被除数, 按位存储。</param>
    /// <returns><paramref name="x" /> % <paramref name="root" />。</returns>
    public static long ModAdd(long x, int root)
    {
      // The C# remainder takes the sign of x, so a negative remainder is lifted by one root; for a
      // positive root the result lies in [0, root). Example: x = -7, root = 3 gives -7 % 3 = -1,
      // then -1 + 3 = 2. A root of 0 throws DivideByZeroException.
      x %= root;
      long mod = x < 0 ? (x + root) : x;
      return mod;
    }

    /// <summary><para>以按位操作的方式求 <paramref name="x" /> % <paramref name="root" /> 的绝对值。</para></summary>
    /// <param name="root">除数, 按位存储。</param>
    /// <param name="x">被除数, 按位存储。</param>
    /// <returns>|<paramref name="x" /> % <paramref name="root" />|。</returns>
    public static long ModAbs(long x, int root)
    {
      // Keeps the magnitude of the signed remainder, so -7 with root 3 gives 1, where ModAdd gives
      // 2.
      long mod = Math.Abs(x % root);
      return mod;
    }

    /// <summary><para>以按位操作的方式求以轴对称的周期函数式的求模。即波动形式。</para></summary>
    /// <param name="root">除数的根，其倍数作为被除数。按位存储。</param>
    /// <param name="x">除数。按位存储。</param>
    /// <returns>结果。</returns>
    public static long Mod2D(long x, int root)
    {
      // Folds x into a sawtooth of period 2·|root|: x is moved up by root, reduced into [0,
      // 2·root) and moved back, giving values from -(root-1) to root-1. A reduced value of 0,
      // reached when x ≡ root modulo 2·root, returns 0 instead of -root. Example with root 3: x =
      // 2 gives 5, then 2; x = 4 gives 7 % 6 = 1, then -2; x = 3 gives 6 % 6 = 0, then 0.
      root = Math.Abs(root);
      x += root;
      x = ModAdd(x, root * 2);
      long mod = x == 0 ? 0 : (x - root);
      return mod;
    }

    /// <summary><para>以按位操作的方式求 <paramref name="x" /> % <paramref name="root" /> 的值。</para><para>当余数小于 0 时, 等于余数加上倍数, 是保持余数为非负的求模算法。</para></summary>
    /// <param name="root">位求模的除数。按位存储。</param>
    /// <param name="x">位求模的被除数, 按位存储。</param>
    /// <returns><paramref name="x" /> % <paramref name="root" />。</returns>
    public static long ModAdd(long x, long root)
    {
      // Same rule as ModAdd(long, int), with root held as long.
      x %= root;
      long mod = x < 0 ? (x + root) : x;
      return mod;
    }

    /// <summary><para>以按位操作的方式求 <paramref name="x" /> % <paramref name="root" /> 的绝对值。</para></summary>
    /// <param name="root">除数, 按位存储。</param>
    /// <param name="x">被除数, 按位存储。</param>
    /// <returns>|<paramref name="x" /> % <paramref name="root" />|。</returns>
    public static long ModAbs(long x, long root)
    {
      // long-root form of ModAbs; the result's magnitude is below |root|.
      long mod = Math.Abs(x % root);
      return mod;
    }

    /// <summary><para>以按位操作的方式求以轴对称的周期函数式的求模。即波动形式。</para></summary>
    /// <param name="root">除数的根，其倍数作为被除数。按位存储。</param>
    /// <param name="x">除数。按位存储。</param>
    /// <returns>结果。</returns>
    public static long Mod2D(long x, long root)
    {
      // Same fold as Mod2D(long, int); here root * 2 is computed in long.
      root = Math.Abs(root);
      x += root;
      x = ModAdd(x, root * 2);
      long mod = x == 0 ? 0 : (x - root);
      return mod;
    }

    /// <summary><para>以按位操作的方式求 <paramref name="x" /> % <paramref name="root" /> 的值。</para><para>当余数小于 0 时, 等于余数加上倍数, 是保持余数为非负的求模算法。</para></summary>
    /// <param name="root">位求模的除数。按位存储。</param>
    /// <param name="x">位求模的被除数, 按位存储。</param>
    /// <returns><paramref name="x" /> % <paramref name="root" />。</returns>
    public static int ModAdd(int x, int root)
    {
      // int form; -7 with root 3 again gives 2.
      x %= root;
      int mod = x < 0 ? (x + root) : x;
      return mod;
    }

    /// <summary><para>以按位操作的方式求 <paramref name="x" /> % <paramref name="root" /> 的绝对值。</para></summary>
    /// <param name="root">除数, 按位存储。</param>
    /// <param name="x">被除数, 按位存储。</param>
    /// <returns>|<paramref name="x" /> % <paramref name="root" />|。</returns>
    public static int ModAbs(int x, int root)
    {
      // int form of ModAbs.
      int mod = Math.Abs(x % root);
      return mod;
    }

    /// <summary><para>以按位操作的方式求以轴对称的周期函数式的求模。即波动形式。</para></summary>
    /// <param name="root">除数的根，其倍数作为被除数。按位存储。</param>
    /// <param name="x">除数。按位存储。</param>
    /// <returns>结果。</returns>
    public static int Mod2D(int x, int root)
    {
      // int form of the fold; root 0 ends in a division by zero inside ModAdd.
      root = Math.Abs(root);
      x += root;
      x = ModAdd(x, root * 2);
      int mod = x == 0 ? 0 : (x - root);
      return mod;
    }

    #endregion

    #region 位数字运算

    #region 大小比较

    /// <summary>将作为两个由 ulong 保存按位数据为无符号数字进行早小的左小右大比较。</summary>
    /// <returns>如果是左小右大则为 true, 否则为 false。等于时返回 true。</returns>
    public static bool LeftIsSmallUnsigned(long small, long large)
    {
      // Compares both values as unsigned 64-bit numbers by checking bit 63 first. A value with
      // that bit set is larger than any value without it, so mixed cases are decided by that bit
      // alone. When both values agree on it, signed order matches unsigned order. Example: small =
      // -1 (all ones, the largest unsigned value) and large = 1 returns false; equal values return
      // true.
      if ((large & SignBit64) != 0)
      {
        if ((small & SignBit64) != 0)
        {
          return small <= large;
        }
        return true;
      }
      else if ((small & SignBit64) != 0)
      {
        return false;
      }
      else
      {
        return small <= large;
      }
    }

    #endregion

    #region 移位

    /// <summary><para>在一个 64 位边界中进行位向左移。实际是高位位向左移。</para></summary>
    /// <param name="bit">在 64 位边界中向左移位的主体部分。</param>
    /// <param name="loBit">在 64 位边界中向左移位为 <paramref name="bit" /> 空出移入 0 后从移出的位中截取了与 <paramref name="bit" /> 被移空出部分相同位数的结果。</param>
    /// <param name="shift0x3F">移位的位数。为 59 位至 63 位时等于 0 位至 4 位的移出和移入结果分别交叉左右互移 1 位。例如, 61 位移位和 2 位移位就是在结果中再移入下一位的原始移位。余同类推。</param>
    /// <returns><paramref name="bit" /> 向左移 <paramref name="shift0x3F" /> 位的结果。</returns>
    public static long BitHiShift(long bit, long loBit, int shift0x3F)
    {
      // Funnel shift left: the result is the upper 64 bits of the 128-bit pair bit:loBit shifted
      // left, so the top shift bits of loBit fill the vacated low bits. The count is reduced
      // modulo 64, and 0 returns bit unchanged.
      shift0x3F &= 0x3F;
      if (shift0x3F == 0)
      {
        return bit;
      }
      // The shift on loBit is arithmetic, so after its top bits are moved down the mask keeps only
      // the low shift bits and drops copies of the sign. Example: shift 4, bit 0x1, loBit
      // 0xF000_0000_0000_0000 reduces loBit to 0xF and gives 0x1F.
      loBit >>= 64 - shift0x3F;
      loBit &= ~(-1L << shift0x3F);
      long data = (bit << shift0x3F) | (loBit);
      return data;
    }

    /// <summary><para>在一个 64 位边界中进行位向右移。实际是低位位向右移。</para></summary>
    /// <param name="bit">在 64 位边界中向右移位的主体部分。</param>
    /// <param name="hiBit">在 64 位边界中向右移位为 <paramref name="bit" /> 空出移入 0 后从移出的位中截取了与 <paramref name="bit" /> 被移空出部分相同位数的结果。</param>
    /// <param name="shift0x3F">移位的位数。为 59 位至 63 位时等于 0 位至 4 位的移出和移入结果分别交叉左右互移 1 位。例如, 61 位移位和 2 位移位就是在结果中再移入下一位的原始移位。余同类推。</param>
    /// <returns><paramref name="bit" /> 向右移 <paramref name="shift0x3F" /> 位的结果。</returns>
    public static long BitLoShift(long hiBit, long bit, int shift0x3F)
    {
      // Funnel shift right: the result is the lower 64 bits of hiBit:bit shifted right, with the
      // low shift bits of hiBit entering at the top. The early return is required. With shift 0,
      // the count 64 - shift is taken modulo 64 as 0, so the mask would clear bit entirely and the
      // method would return hiBit.
      shift0x3F &= 0x3F;
      if (shift0x3F == 0)
      {
        return bit;
      }
      // The arithmetic shift may copy the sign into the top shift bits; the mask keeps only the
      // low 64 - shift bits so hiBit can be ORed in. Example: shift 4, hiBit 0x3, bit 0x10 gives
      // 0x3000_0000_0000_0001.
      bit >>= shift0x3F;
      bit &= ~(-1L << (64 - shift0x3F));
      long data = (hiBit << (64 - shift0x3F)) | (bit);
      return data;
    }

    /// <summary><para>反转 64 位整数的位序。</para></summary>
    /// <param name="bit">要交换的主数据。</param>
    /// <returns>交换位序的结果。</returns>
    public static long BitExchange(long bit)
    {
      // Reverses bit order by swapping ever smaller halves: the 32-bit halves, then the 16-bit
      // pairs inside each, down to neighbouring single bits. Each step's masks discard the bits
      // that << and the arithmetic >> move into positions the step must not keep. Example: 1
      // becomes SignBit64, and 0x0F becomes 0xF000_0000_0000_0000.
      long exg = bit;
      exg = (exg << 32 & HiMask32) | (exg >> 32 & LoMask32);
      exg = (exg << 16 & HiMask16) | (exg >> 16 & LoMask16);
      exg = (exg << 08 & HiMask8) | (exg >> 08 & LoMask8);
      exg = (exg << 04 & HiMask4) | (exg >> 04 & LoMask4);
      exg = (exg << 02 & HiMask2) | (exg >> 02 & LoMask2);
      exg = (exg << 01 & HiMask1) | (exg >> 01 & LoMask1);
      return exg;
    }

    /// <summary><para>在一个 32 位边界中进行位向左移。实际是高位位向左移。</para></summary>
    /// <param name="bit">在 32 位边界中向左移位的主体部分。</param>
    /// <param name="loBit">在 32 位边界中向左移位为 <paramref name="bit" /> 空出移入 0 后从移出的位中截取了与 <paramref name="bit" /> 被移空出部分相同位数的结果。</param>
    /// <param name="shift0x1F">移位的位数。为 27 位至 31 位时等于 0 位至 4 位的移出和移入结果分别交叉左右互移 1 位。例如, 29 位移位和 2 位移位就是在结果中再移入下一位的原始移位。余同类推。</param>
    /// <returns><paramref name="bit" /> 向左移 <paramref name="shift0x1F" /> 位的结果。</returns>
    public static int BitHiShift(int bit, int loBit, int shift0x1F)
    {
      // 32-bit funnel left shift, with the count taken modulo 32. Example: shift 8, bit 0x12,
      // loBit 0xAB00_0000 gives 0x12AB; the mask strips the 0xFFFFFF sign copies from loBit.
      shift0x1F &= 0x1F;
      if (shift0x1F == 0)
      {
        return bit;
      }
      loBit >>= 32 - shift0x1F;
      loBit &= ~(-1 << shift0x1F);
      int data = (bit << shift0x1F) | (loBit);
      return data;
    }

    /// <summary><para>在一个 32 位边界中进行位向右移。实际是低位位向右移。</para></summary>
    /// <param name="bit">在 32 位边界中向右移位的主体部分。</param>
    /// <param name="hiBit">在 32 位边界中向右移位为 <paramref name="bit" /> 空出移入 0 后从移出的位中截取了与 <paramref name="bit" /> 被移空出部分相同位数的结果。</param>
    /// <param name="shift0x1F">移位的位数。为 27 位至 31 位时等于 0 位至 4 位的移出和移入结果分别交叉左右互移 1 位。例如, 29 位移位和 2 位移位就是在结果中再移入下一位的原始移位。余同类推。</param>
    /// <returns><paramref name="bit" /> 向右移 <paramref name="shift0x1F" /> 位的结果。</returns>
    public static int BitLoShift(int hiBit, int bit, int shift0x1F)
    {
      // 32-bit funnel right shift. The early return is required for the same reason as in the
      // 64-bit form, since 32 - 0 is taken modulo 32. Example: shift 8, hiBit 0xCD, bit 0x1200
      // gives 0xCD00_0012.
      shift0x1F &= 0x1F;
      if (shift0x1F == 0)
      {
        return bit;
      }
      bit >>= shift0x1F;
      bit &= ~(-1 << (32 - shift0x1F));
      int data = (hiBit << (32 - shift0x1F)) | (bit);
      return data;
    }

    /// <summary><para>反转 32 位整数的位序。</para></summary>
    /// <param name="bit">要交换的主数据, 与交换结果相同。</param>
    /// <returns>交换位序的结果。</returns>
    public static int BitExchange(int bit)
    {
      // Five swap steps (16, 8, 4, 2, 1) reverse all 32 bits. GetBitRange and SetBitRange rely on
      // this to turn a mask's lowest set bit into a highest set bit that Log2 can find.
      int exg = bit;
      exg = ((exg << 16) & unchecked((int)0xFFFF0000)) | ((exg >> 16) & +0x0000FFFF);
      exg = ((exg << 08) & unchecked((int)0xFF00FF00)) | ((exg >> 08) & +0x00FF00FF);
      exg = ((exg << 04) & unchecked((int)0xF0F0F0F0)) | ((exg >> 04) & +0x0F0F0F0F);
      exg = ((exg << 02) & unchecked((int)0xCCCCCCCC)) | ((exg >> 02) & +0x33333333);
      exg = ((exg << 01) & unchecked((int)0xAAAAAAAA)) | ((exg >> 01) & +0x55555555);
      return exg;
    }

    /// <summary><para>在一个 8 位边界中进行位向右移。实际是低位位向右移。</para></summary>
    /// <param name="bit">在 8 位边界中向右移位的主体部分。</param>
    /// <param name="hiBit">在 8 位边界中向右移位为 <paramref name="bit" /> 空出移入 0 后从移出的位中截取了与 <paramref name="bit" /> 被移空出部分相同位数的结果。</param>
    /// <param name="shift0x7">移位的位数。为 5 位至 7 位时等于 0 位至 2 位的移出和移入结果分别交叉左右互移 1 位。例如, 6 位移位和 2 位移位就是在结果中再移入下一位的原始移位。余同类推。</param>
    /// <returns><paramref name="bit" /> 向右移 <paramref name="shift0x7" /> 位的结果。</returns>
    public static byte BitLoShift(byte hiBit, byte bit, int shift0x7)
    {
      // 8-bit funnel right shift. Both bytes are promoted to int, so the shift of bit is logical,
      // and the final cast to byte drops the bits of hiBit shifted above bit 7. Example: hiBit
      // 0x01, bit 0x80, shift 1 gives 0x40 | 0x80 = 0xC0.
      shift0x7 &= 0x7;
      if (shift0x7 == 0)
      {
        return bit;
      }
      bit >>= shift0x7;
      byte data = (byte)((hiBit << (8 - shift0x7)) | (bit & ~(0xFF << (8 - shift0x7))));
      return data;
    }

    #endregion

    #region 运算

    /// <summary>将有符号数字转换为无符号数字。支持 +/-2^64 的量化。</summary>
    public static double Unsign(int x)
    {
      // Reads the int's bit pattern as unsigned. Each 16-bit half is masked after the arithmetic
      // shift so it is non-negative, then the halves are recombined in double. Example: -1 gives
      // 65535 · 65536 + 65535 = 4294967295.
      double y = (((x >> 16) & 0xFFFF) * 65536d) + ((x >> 00) & 0xFFFF);
      return y;
    }

    /// <summary>将有符号数字转换为无符号数字。支持 +/-2^64 的量化。</summary>
    public static double Unsign(long x)
    {
      // Same for 64 bits using 32-bit halves. double keeps 53 significant bits, so results above
      // 2^53 are rounded; -1 gives about 1.8446744073709552E19.
      double y = (((x >> 32) & LoMask32) * (double)0x1_00_00_00_00L) + ((x >> 00) & LoMask32);
      return y;
    }

    #region 开方

    /// <summary>以位弹出方式快速求最大整数开方。</summary>
    /// <param name="x">要求开方的整数。</param>
    /// <returns>开方的结果。</returns>
    public static long Sqrt(long x)
    {
      // Discards the stack output of the two-argument form.
      long stack;
      long sqrt = BitLogic.Sqrt(x, out stack);
      return sqrt;
    }

    /// <summary>以位弹出方式快速求最大整数开方。</summary>
    /// <param name="x">要求开方的整数。</param>
    /// <returns>开方的结果。</returns>
    public static int Sqrt(int x)
    {
      int stack;
      int sqrt = BitLogic.Sqrt(x, out stack);
      return sqrt;
    }

    /// <summary>以位弹出方式快速求最大整数开方。</summary>
    /// <param name="x">要求开方的整数。</param>
    /// <param name="stack">开方产生的堆栈空间。</param>
    /// <returns>开方的结果。</returns>
    public static long Sqrt(long x, out long stack)
    {
      // Computes the root digit by digit in base 4. pow selects the next two-bit digit of x, and
      // top holds the running remainder: the prefix of x read so far minus sqrt squared. After
      // each step stack equals 2·sqrt, so the stack returned to callers is twice the root.
      long pow = 0x30_00_00_00__00_00_00_00L;
      // Handles the top digit before the loop. Masking with 0x3 after the arithmetic shift limits
      // it to 0–3, so a negative x is taken as its unsigned 64-bit pattern (-1 gives 4294967295).
      // A top digit of 1 to 3 starts with root 1 and remainder digit - 1; a top digit of 0 starts
      // from root 0.
      long top = (((unchecked((long)0xC0_00_00_00__00_00_00_00UL) & x) >> 62) & 0x3) - 1;
      long sqrt = 0;
      if (top < 0)
      {
        stack = 0;
        top = 0;
      }
      else
      {
        stack = 2;
        sqrt = 1;
      }
      for (int i = 60; i >= 0; i -= 2)
      {
        sqrt <<= 1;
        stack <<= 1;
        top <<= 2;
        top |= (pow & x) >> i;
        // Doubling sqrt makes stack 4·sqrt, and the pre-increment turns it into the trial 4·sqrt +
        // 1, which is how much the square grows when a 1 is appended to the root. On failure stack
        // steps back to 4·sqrt; on success it steps forward to 4·sqrt + 2. Either way stack stays
        // equal to 2·sqrt.
        long sub = top - ++stack;
        if (sub < 0)
        {
          --stack;
        }
        else
        {
          ++stack;
          ++sqrt;
          top = sub;
        }
        pow >>= 2;
      }
      return sqrt;
    }

    /// <summary>以位弹出方式快速求最大整数开方。</summary>
    /// <param name="x">要求开方的整数。</param>
    /// <param name="stack">开方产生的堆栈空间。</param>
    /// <returns>开方的结果。</returns>
    public static int Sqrt(int x, out int stack)
    {
      // 32-bit form with 16 digits. Example x = 10 (digits 0…0, 2, 2): the leading zero digits
      // leave everything 0. Digit 2 gives remainder 2, trial 1 succeeds, and sqrt becomes 1 with
      // remainder 1. The last digit gives remainder 6, trial 5 succeeds, and the result is sqrt 3
      // with remainder 1 and stack 6.
      int pow = 0x30_00_00_00;
      int top = (((unchecked((int)0xC0_00_00_00) & x) >> 30) & 0x3) - 1;
      int sqrt = 0;
      if (top < 0)
      {
        stack = 0;
        top = 0;
      }
      else
      {
        stack = 2;
        sqrt = 1;
      }
      for (int i = 28; i >= 0; i -= 2)
      {
        sqrt <<= 1;
        stack <<= 1;
        top <<= 2;
        top |= (pow & x) >> i;
        int sub = top - ++stack;
        if (sub < 0)
        {
          --stack;
        }
        else
        {
          ++stack;
          ++sqrt;
          top = sub;
        }
        pow >>= 2;
      }
      return sqrt;
    }

    #endregion

    #region 幂

    /// <summary>求 power 幂。</summary>
    /// <param name="power">在 long 类型中不是无符号的。</param>
    public static long Pow(long x, int power)
    {
      // Widens power and uses the long overload.
      long pow = Pow(x, (long)power);
      return pow;
    }

    /// <summary>求 power 幂。</summary>
    /// <param name="power">在 long 类型中不是无符号的。</param>
    public static long Pow(long x, long power)
    {
      // A negative power gives an integer reciprocal, so only x = 1 and x = -1 have non-zero
      // results. For -1 the sign of the power does not change the result, so the power is negated
      // and computed normally. Any other non-zero x truncates to 0. x = 0 is passed to
      // Checker.ArgumentTrue as a failed condition.
      if (power < 0)
      {
        Checker.ArgumentTrue(x != 0, 1, null);
        if (x == -1)
        {
          power = -power;
        }
        else if (x == 1)
        {
          return 1;
        }
        else
        {
          return 0;
        }
      }
      // Uses square-and-multiply over the bits of power, lowest first: x is squared at every step
      // and multiplied into y when the current bit is set. Example: x = 3, power = 5 (binary 101)
      // gives y = 3, then x = 9 and 81, then y = 3 · 81 = 243. Power 0 returns 1.
      long y = 1;
      for (long term = power; term > 0; term >>= 1)
      {
        if ((term & 1) != 0)
        {
          y *= x;
        }
        x *= x;
      }
      return y;
    }

    /// <summary>求 power 幂。</summary>
    /// <param name="power">在 int 类型中不是无符号的。</param>
    public static int Pow(int x, int power)
    {
      // int form with the same negative-power rules and loop.
      if (power < 0)
      {
        Checker.ArgumentTrue(x != 0, 1, null);
        if (x == -1)
        {
          power = -power;
        }
        else if (x == 1)
        {
          return 1;
        }
        else
        {
          return 0;
        }
      }
      int y = 1;
      for (int term = power; term > 0; term >>= 1)
      {
        if ((term & 1) != 0)
        {
          y *= x;
        }
        x *= x;
      }
      return y;
    }

    #endregion

    #region 对数

    /// <summary>以二进制弹出方式对局部数据进行快速区域式对数运算。</summary>
    public static long Log(long x, long e)
    {
      // Computes floor(log_e x) by finding the exponent's binary digits. The first loop squares e
      // (e, e², e⁴, …) only while power is at most floor(sqrt(x)), so power² never exceeds x and
      // stays in range. The second loop walks back down with Sqrt, which returns e^(2^(k-1))
      // exactly from the perfect square e^(2^k). Each power that still fits into the remaining x
      // is divided out and sets one bit of the result.
      Checker.ArgumentTrue(e > 1 && x > 0, 1, null);
      long sqrt = BitLogic.Sqrt(x);
      long power = e;
      for (; 1 <= power && power <= sqrt; power *= power) { }
      long log = 0;
      // Example Log(1000, 10): sqrt is 31, so squaring stops at 100. 1000 ≥ 100 leaves x = 10 and
      // log 1. Power 10 doubles log to 2, and 10 ≥ 10 leaves x = 1 and log 3. Sqrt(10) = 3 is
      // below e, which ends the loop with 3.
      for (; power >= e; power = BitLogic.Sqrt(power))
      {
        log <<= 1;
        if (x >= power)
        {
          x /= power;
          ++log;
        }
      }
      return log;
    }

    /// <summary>以二进制弹出方式对局部数据进行快速区域式对数运算。</summary>
    public static int Log(int x, int e)
    {
      // int form; the same squaring bound keeps power · power within int.
      Checker.ArgumentTrue(e > 1 && x > 0, 1, null);
      int sqrt = BitLogic.Sqrt(x);
      int power = e;
      for (; 1 <= power && power <= sqrt; power *= power) { }
      int log = 0;
      for (; power >= e; power = BitLogic.Sqrt(power))
      {
        log <<= 1;
        if (x >= power)
        {
          x /= power;
          ++log;
        }
      }
      return log;
    }

    /// <summary>以二进制划分法计算对上整数对数。</summary>
    /// <param name="x">底数。</param>
    /// <returns>进幂。</returns>
    public static int Log2(long x)
    {
      // Returns the index of the highest set bit, the floor of log base 2, by binary search. Each
      // step tests the upper half of the range the running mask still selects, adds the half width
      // to ans when that half holds a set bit, and narrows the mask to that half or the lower one.
      // x = 0 returns 0, and a negative x returns 63.
      int ans = 0;
      long mChecksum = -1L;
      Log2(x, ref ans, 32, HiMask32, ref mChecksum);
      Log2(x, ref ans, 16, HiMask16, ref mChecksum);
      Log2(x, ref ans, 8, HiMask8, ref mChecksum);
      Log2(x, ref ans, 4, HiMask4, ref mChecksum);
      Log2(x, ref ans, 2, HiMask2, ref mChecksum);
      Log2(x, ref ans, 1, HiMask1, ref mChecksum);
      return ans;
    }

    /// <summary>以二进制划分法计算对上整数对数。</summary>
    /// <param name="x">底数。</param>
    /// <returns>进幂。</returns>
    public static int Log2(int x)
    {
      // Example x = 0x0F00: the upper 16 bits are empty, so the lower half is kept. The upper byte
      // 0x0F adds 8, and its upper nibble is empty. The upper pair of the 0xF nibble adds 2, and
      // the upper bit of that pair adds 1, giving 11.
      int ans = 0;
      int mChecksum = -1;
      Log2(x, ref ans, 16, unchecked((int)0xFFFF0000), ref mChecksum);
      Log2(x, ref ans, 08, unchecked((int)0xFF00FF00), ref mChecksum);
      Log2(x, ref ans, 04, unchecked((int)0xF0F0F0F0), ref mChecksum);
      Log2(x, ref ans, 02, unchecked((int)0xCCCCCCCC), ref mChecksum);
      Log2(x, ref ans, 01, unchecked((int)0xAAAAAAAA), ref mChecksum);
      return ans;
    }

    /// <summary>以二进制划分法计算对上整数对数。</summary>
    /// <param name="x">底数。</param>
    /// <returns>进幂。</returns>
    public static byte Log2(byte x)
    {
      // 8-bit form with three steps, returning 0 to 7.
      byte ans = 0;
      byte mChecksum = 0xFF;
      Log2(x, ref ans, 04, (byte)0xF0, ref mChecksum);
      Log2(x, ref ans, 02, (byte)0xCC, ref mChecksum);
      Log2(x, ref ans, 01, (byte)0xAA, ref mChecksum);
      return ans;
    }

    /// <summary>
    /// Performs one halving step: check is this width's upper-half pattern and checkif holds the
    /// bits still in play. The half widths are distinct powers of two, so ORing add into ans acts
    /// as addition. checkif is narrowed for the next, finer step, so the calls must run from the
    /// widest width to the narrowest.
    /// </summary>
    private static void Log2(long x, ref int ans, int add, long check, ref long checkif)
    {
      if (((x & checkif) & check) != 0)
      {
        ans |= add;
      }
      else
      {
        check = ~check;
      }
      checkif &= check;
    }

    /// <summary>
    /// int version of the halving step.
    /// </summary>
    private static void Log2(int x, ref int ans, int add, int check, ref int checkif)
    {
      if (((x & checkif) & check) != 0)
      {
        ans |= add;
      }
      else
      {
        check = ~check;
      }
      checkif &= check;
    }

    /// <summary>
    /// byte version of the halving step.
    /// </summary>
    private static void Log2(byte x, ref byte ans, byte add, byte check, ref byte checkif)
    {
      if (((x & checkif) & check) != 0)
      {
        ans |= add;
      }
      else
      {
        // ~ promotes to int, so the result is masked back to 8 bits before the cast.
        check = (byte)(~check & 0xFF);
      }
      checkif &= check;
    }

    /// <summary>以二进制划分法计算从低位开始的第一个 0 出现的位。</summary>
    /// <param name="x">底数。</param>
    /// <returns>进幂。</returns>
    public static int ZeroFromLowest(long x)
    {
      // Runs the same halving search, but it prefers the lower half and counts add only when the
      // selected lower half has no set bit. The result is the index of the lowest set bit, which
      // equals the number of zero bits below it; x = 0 gives 63. Example (int form), x = 8: the
      // bit is found in every lower half down to the nibble. Then the empty low pair adds 2 and
      // the empty low bit of the next pair adds 1, giving 3.
      int ans = 0;
      long mChecksum = -1L;
      ZeroFromLowest(x, ref ans, 32, LoMask32, ref mChecksum);
      ZeroFromLowest(x, ref ans, 16, LoMask16, ref mChecksum);
      ZeroFromLowest(x, ref ans, 8, LoMask8, ref mChecksum);
      ZeroFromLowest(x, ref ans, 4, LoMask4, ref mChecksum);
      ZeroFromLowest(x, ref ans, 2, LoMask2, ref mChecksum);
      ZeroFromLowest(x, ref ans, 1, LoMask1, ref mChecksum);
      return ans;
    }

    /// <summary>以二进制划分法计算从低位开始的第一个 0 出现的位。</summary>
    /// <param name="x">底数。</param>
    /// <returns>进幂。</returns>
    public static int ZeroFromLowest(int x)
    {
      // int form with five steps; x = 0 gives 31.
      int ans = 0;
      int mChecksum = -1;
      ZeroFromLowest(x, ref ans, 16, 0x0000FFFF, ref mChecksum);
      ZeroFromLowest(x, ref ans, 08, 0x00FF00FF, ref mChecksum);
      ZeroFromLowest(x, ref ans, 04, 0x0F0F0F0F, ref mChecksum);
      ZeroFromLowest(x, ref ans, 02, 0x33333333, ref mChecksum);
      ZeroFromLowest(x, ref ans, 01, 0x55555555, ref mChecksum);
      return ans;
    }

    /// <summary>
    /// Unlike the Log2 step, the inversion happens in the taken branch: an empty lower half moves
    /// the search up, and otherwise checkif keeps the lower half.
    /// </summary>
    private static void ZeroFromLowest(long x, ref int ans, int add, long check, ref long checkif)
    {
      if (((x & checkif) & check) == 0)
      {
        ans |= add;
        check = ~check;
      }
      checkif &= check;
    }

    /// <summary>
    /// int version of the lowest-bit step.
    /// </summary>
    private static void ZeroFromLowest(int x, ref int ans, int add, int check, ref int checkif)
    {
      if (((x & checkif) & check) == 0)
      {
        ans |= add;
        check = ~check;
      }
      checkif &= check;
    }
    #endregion

    #endregion

    #endregion

    #endregion

    #region 转换

    #region 为字符串

    /// <summary>转换为二进制的连续字符串。</summary>
    /// <param name="values">要转换的数字组。最小单位为 byte, 是因为在实际显示二进制数字时, 不但涉及语言的顺序问题, 还涉及文件内数据顺序和体系结构的数据顺序问题。因此, 为了简单, 可以首先转换为 byte 和 byte[], 然后再调用这个函数。外部函数不用关注体系顺序等问题, 只要用显示的数据顺序进行显示的准备即可。</param>
    /// <param name="zero">等于 0 的字符串。</param>
    /// <param name="one">等于 1 的字符串。</param>
    /// <param name="parByte">八位间隔的字符串。</param>
    /// <returns>连续的二进制串。</returns>
    public static string ToBitString(this IEnumerable<byte> values, string zero = "0", string one = "1", string parByte = " ")
    {
      // Empty input returns an empty string without taking a builder. Otherwise bytes are written
      // in enumeration order, with parByte placed only between them. Example: {0x01, 0xA0} gives
      // 00000001 10100000.
      Checker.ArgumentNotNull(values, 1, null);
      using (IEnumerator<byte> enumerator = values.GetEnumerator())
      {
        if (!enumerator.MoveNext())
        {
          return "";
        }
        else
        {
          // The builder comes from StaticStringBuilder.Take, and the result string is obtained
          // from it through StaticStringBuilder.ReturnString.
          StringBuilder builder = StaticStringBuilder.Take();
          SetBitString(enumerator.Current, zero, one, builder);
          while (enumerator.MoveNext())
          {
            builder.Append(parByte);
            SetBitString(enumerator.Current, zero, one, builder);
          }
          return StaticStringBuilder.ReturnString(builder);
        }
      }
    }

    private static void SetBitString(byte data, string zero, string one, StringBuilder builder)
    {
      // Writes the eight bits most significant first, one zero or one token per bit, so
      // multi-character tokens widen the output.
      builder.Append(((data & 0x80) == 0) ? zero : one);
      for (int mask = 0x40; mask != 0; mask >>= 1)
      {
        builder.Append(((data & mask) == 0) ? zero : one);
      }
    }

    /// <summary>转换为二进制的连续字符串。</summary>
    /// <inheritdoc cref = "M:PelsaVan.BitLogic.ToBitString(System.Collections.Generic.IEnumerable{System.Byte},System.String,System.String,System.String)" />
    public static string ToBitString(this int value, string zero = "0", string one = "1", string parByte = " ")
    {
      // With startsWithLower false, GetBytes puts the most significant byte first on any platform,
      // so the string reads like the written number. 0x0102 gives 00000000 00000000 00000001
      // 00000010.
      return ToBitString(GetBytes(value, false), zero, one, parByte);
    }

    /// <summary>转换为二进制的连续字符串。</summary>
    /// <inheritdoc cref = "M:PelsaVan.BitLogic.ToBitString(System.Collections.Generic.IEnumerable{System.Byte},System.String,System.String,System.String)" />
    public static string ToBitString(this long value, string zero = "0", string one = "1", string parByte = " ")
    {
      // Same as the int form, producing eight groups.
      return ToBitString(GetBytes(value, false), zero, one, parByte);
    }

    #endregion

    #region 分拆和重建 byte

    #region 分拆为 byte, 从高到低

    /// <summary>将 <see cref="int" /> 类型的数据分拆为以高位字节在前的 4 个字节。</summary>
    public static void GetBytes(this int value, out byte highest, out byte higher2, out byte lower2, out byte lowest)
    {
      // Each byte is cut out by shift and mask; the mask also removes sign copies the arithmetic
      // shift brings down. Example: 0x01020304 gives highest 0x01, higher2 0x02, lower2 0x03,
      // lowest 0x04.
      lowest = (byte)(value & 0xFF);
      lower2 = (byte)((value >> 8) & 0xFF);
      higher2 = (byte)((value >> 16) & 0xFF);
      highest = (byte)((value >> 24) & 0xFF);
    }

    /// <summary>将 <see cref="long" /> 类型的数据分拆为以高位字节在前的 8 个字节。
    ///<para><b>注意, 制作时以 64 位的正负为准而非正数</b></para>
    ///</summary>
    public static void GetBytes(this long value, out byte highest, out byte higher2, out byte higher3, out byte higher4, out byte lower3, out byte lower4, out byte lower2, out byte lowest)
    {
      // By position, the outputs run from the most significant byte (bits 56–63) down to the least
      // (bits 0–7). The fifth output, lower3, carries bits 24–31, and the sixth, lower4, carries
      // bits 16–23.
      lowest = (byte)(value & 0xFF);
      lower2 = (byte)((value >> 8) & 0xFF);
      lower4 = (byte)((value >> 16) & 0xFF);
      lower3 = (byte)((value >> 24) & 0xFF);
      higher4 = (byte)((value >> 32) & 0xFF);
      higher3 = (byte)((value >> 40) & 0xFF);
      higher2 = (byte)((value >> 48) & 0xFF);
      highest = (byte)((value >> 56) & 0xFF);
    }

    /// <summary>将 <see cref="long" /> 类型的数据分拆为以高位整数在前的 2 个整数。</summary>
    public static void GetInt32s(this long value, out int higher, out int lower)
    {
      // lower keeps the low 32-bit pattern and can be negative. Example: 0x0000_0001_FFFF_FFFF
      // gives higher 1, lower -1.
      lower = (int)(value & LoMask32);
      higher = (int)((value >> 32) & LoMask32);
    }

    #endregion

    #region 分拆为 byte, 从低到高

    /// <summary>将 <see cref="int" /> 类型的数据分拆为 byte 数组 (以高位字节在前的字节顺序)。</summary>
    /// <param name="startsWithLower">按与 <see cref="BitConverter" /> 的顺序的相反顺进行组织。</param>
    public static byte[] GetBytes(this int value, bool startsWithLower)
    {
      // BitConverter writes in machine order, so it is used as-is exactly when that order matches
      // the request. The XOR is true for most significant first on a big-endian machine or least
      // significant first on a little-endian one; otherwise bytes are placed by hand. Either way,
      // true puts the lowest byte at index 0 and false puts the highest byte there.
      if ((!startsWithLower) ^ BitConverter.IsLittleEndian)
      {
        return BitConverter.GetBytes(value);
      }
      byte[] bytes = new byte[4];
      if (startsWithLower)
      {
        GetBytes(value, out bytes[3], out bytes[2], out bytes[1], out bytes[0]);
      }
      else
      {
        GetBytes(value, out bytes[0], out bytes[1], out bytes[2], out bytes[3]);
      }
      return bytes;
    }

    /// <summary>将 <see cref="long" /> 类型的数据分拆为 byte 数组 (以高位字节在前的字节顺序)。</summary>
    /// <param name="startsWithLower">按与 <see cref="BitConverter" /> 的顺序的相反顺进行组织。</param>
    public static byte[] GetBytes(this long value, bool startsWithLower)
    {
      // Same order selection as the int overload, for eight bytes.
      if ((!startsWithLower) ^ BitConverter.IsLittleEndian)
      {
        return BitConverter.GetBytes(value);
      }
      byte[] bytes = new byte[8];
      if (startsWithLower)
      {
        GetBytes(value, out bytes[7], out bytes[6], out bytes[5], out bytes[4], out bytes[3],
          out bytes[2], out bytes[1], out bytes[0]);
      }
      else
      {
        GetBytes(value, out bytes[0], out bytes[1], out bytes[2], out bytes[3], out bytes[4],
          out bytes[5], out bytes[6], out bytes[7]);
      }
      return bytes;
    }

    /// <summary>将 <see cref="long" /> 类型的数据分拆为以高位整数在前的 2 个整数。</summary>
    public static int[] GetInt32s(this long value, bool startsWithLower)
    {
      // true gives [lower, higher], the order that ToInt64(IEnumerable<int>) reads back.
      int[] int32s = new int[2];
      if (startsWithLower)
      {
        GetInt32s(value, out int32s[1], out int32s[0]);
      }
      else
      {
        GetInt32s(value, out int32s[0], out int32s[1]);
      }
      return int32s;
    }

    #endregion

    #region 重建 int

    /// <summary>将以字节划分的数字组转化为 <see cref="int"/> 的数字组。</summary>
    /// <remarks>最后的剩余部分</remarks>
    public static IEnumerable<int> ToInt32(this IEnumerable<byte> bytes)
    {
      // Packs bytes low-first, placing byte k of each group at bits 8k, so it inverts
      // GetBytes(value, true). A final group of fewer than four bytes is still returned, with its
      // missing upper bytes zero. Example: {01, 02, 03, 04, 05} gives 0x04030201 and 0x05. Nothing
      // is read until the result is enumerated.
      int rans = 0;
      int bit = 0;
      foreach (byte bits in bytes)
      {
        rans |= (int)bits << bit * 8;
        if (++bit == 4)
        {
          yield return rans;
          rans = 0;
          bit = 0;
        }
      }
      if (bit != 0)
      {
        yield return rans;
      }
    }

    #endregion

    #region 重建 long

    /// <summary>将以字节划分的数字组转化为 <see cref="long"/> 的数字组。</summary>
    /// <remarks>最后的剩余部分 </remarks>
    public static IEnumerable<long> ToInt64(this IEnumerable<byte> bytes)
    {
      long rans = 0;
      int bit = 0;
      foreach (byte bits in bytes)
      {
        // The byte is widened as an unsigned value before shifting, so it lands unchanged at bits
        // 8k. As in ToInt32, a short final group is returned with zero upper bytes.
        rans |= (long)(0xFFUL & bits) << bit * 8;
        if (++bit == 8)
        {
          yield return rans;
          rans = 0;
          bit = 0;
        }
      }
      if (bit != 0)
      {
        yield return rans;
      }
    }

    /// <summary>将以字节划分的数字组转化为 <see cref="long"/> 的数字组。</summary>
    /// <remarks>最后的剩余部分 </remarks>
    public static IEnumerable<long> ToInt64(this IEnumerable<int> ints)
    {
      // Pairs ints as (low, high): the first of each pair is held, and the second completes a long
      // with the held value in bits 0–31. The low half is masked so its sign does not spread
      // upward, which makes this the inverse of GetInt32s(value, true). A lone trailing int is
      // converted directly and so sign-extends: a final -1 yields -1L, not 0xFFFF_FFFF.
      int rans = 0;
      int bit = 0;
      foreach (int bits in ints)
      {
        if (bit == 0)
        {
          rans = bits;
        }
        else
        {
          int lans = rans;
          int gans = bits;
          yield return ((long)gans << 32) | (lans & LoMask32);
          bit = 0;
          continue;
        }
        ++bit;
      }
      if (bit != 0)
      {
        yield return rans;
      }
    }
    #endregion
    #endregion

    #region 批量操作

    #region 扩展为 long / ulong / int / uint

    /// <summary>将按 long 划分的位队列整体移位。</summary>
    /// <param name="shift0x3F">向左的偏移。</param>
    public static IEnumerable<long> BitShift(this IEnumerable<long> bits, int shift0x3F)
    {
      // This method is not an iterator, so the argument check runs at call time; the shifting runs
      // later in the private iterators. A positive count moves bits toward later, more significant
      // elements, and a negative count moves them toward earlier ones. The magnitude is taken
      // modulo 64, so a count of 64 leaves every element unchanged.
      Checker.ArgumentNotNull(bits, 1, null);
      if (shift0x3F == 0)
      {
        // A zero count returns the same sequence object, not a copy.
        return bits;
      }
      else if (shift0x3F > 0)
      {
        IEnumerable<long> data = BitHiShift(bits, shift0x3F & 0x3F);
        return data;
      }
      else
      {
        shift0x3F = -shift0x3F;
        IEnumerable<long> data = BitLoShift(bits, shift0x3F & 0x3F);
        return data;
      }
    }

    /// <summary>将按 int 划分的位队列整体移位。</summary>
    /// <param name="shift0x1F">向左的偏移。</param>
    public static IEnumerable<int> BitShift(this IEnumerable<int> bits, int shift0x1F)
    {
      // int form; the magnitude is taken modulo 32.
      Checker.ArgumentNotNull(bits, 1, null);
      if (shift0x1F == 0)
      {
        return bits;
      }
      else if (shift0x1F > 0)
      {
        IEnumerable<int> data = BitHiShift(bits, shift0x1F & 0x1F);
        return data;
      }
      else
      {
        shift0x1F = -shift0x1F;
        IEnumerable<int> data = BitLoShift(bits, shift0x1F & 0x1F);
        return data;
      }
    }

    /// <summary>
    /// Each output word is the current word shifted right, with the low bits of the next word
    /// entering at the top; the last word takes zeros. The output has as many elements as the
    /// input, and bits shifted out of the first word are lost. Example, shift 4: {0x10, 0x3} gives
    /// {0x3000_0000_0000_0001, 0}.
    /// </summary>
    private static IEnumerable<long> BitLoShift(this IEnumerable<long> bits, int shift)
    {
      using (IEnumerator<long> enumerator = bits.GetEnumerator())
      {
        if (!enumerator.MoveNext())
        {
          yield break;
        }
        long low = enumerator.Current;
        long high;
        while (enumerator.MoveNext())
        {
          high = enumerator.Current;
          yield return BitLoShift(high, low, shift);
          low = high;
        }
        yield return BitLoShift(0, low, shift);
      }
      yield break;
    }

    /// <summary>
    /// The first word takes zeros at the bottom, and each later word takes the top bits of the
    /// previous one. No extra element is added, so bits shifted out of the last word are dropped.
    /// Example, shift 4: {0xF000_0000_0000_0000, 0x1} gives {0, 0x1F}.
    /// </summary>
    private static IEnumerable<long> BitHiShift(this IEnumerable<long> bits, int shift)
    {
      using (IEnumerator<long> enumerator = bits.GetEnumerator())
      {
        if (!enumerator.MoveNext())
        {
          yield break;
        }
        long low = enumerator.Current;
        yield return BitHiShift(low, 0, shift);
        long high;
        while (enumerator.MoveNext())
        {
          high = enumerator.Current;
          yield return BitHiShift(high, low, shift);
          low = high;
        }
      }
      yield break;
    }

    /// <summary>
    /// 32-bit counterpart; shift 4 turns {0x10, 0x3} into {0x3000_0001, 0}.
    /// </summary>
    private static IEnumerable<int> BitLoShift(this IEnumerable<int> bits, int shift)
    {
      using (IEnumerator<int> enumerator = bits.GetEnumerator())
      {
        if (!enumerator.MoveNext())
        {
          yield break;
        }
        int low = enumerator.Current;
        int high;
        while (enumerator.MoveNext())
        {
          high = enumerator.Current;
          yield return BitLoShift(high, low, shift);
          low = high;
        }
        yield return BitLoShift(0, low, shift);
      }
      yield break;
    }

    /// <summary>
    /// 32-bit counterpart; shift 4 turns {0xF000_0000, 0x1} into {0, 0x1F}.
    /// </summary>
    private static IEnumerable<int> BitHiShift(this IEnumerable<int> bits, int shift)
    {
      using (IEnumerator<int> enumerator = bits.GetEnumerator())
      {
        if (!enumerator.MoveNext())
        {
          yield break;
        }
        int low = enumerator.Current;
        yield return BitHiShift(low, 0, shift);
        int high;
        while (enumerator.MoveNext())
        {
          high = enumerator.Current;
          yield return BitHiShift(high, low, shift);
          low = high;
        }
      }
      yield break;
    }
    #endregion

    #endregion

    #endregion
  }
}
