/*
 * Carries the price and option greeks of a single trade for a symbol. Serialize and Deserialize
 * convert it to and from the tagged form, pairing each property with its index constant after the
 * base handles its own fields.
 */
using System;

namespace Garmedex.Messages
{
  public class MsgGreeksTrade : MsgFeedSymbolBase
  {
    /// <summary>
    /// Get and Set read the index constants only after this constructor passes the type to
    /// SetFieldIndex.
    /// </summary>
    static MsgGreeksTrade() { SetFieldIndex(typeof(MsgGreeksTrade)); }

    protected static readonly int TIME;
    protected static readonly int PRICE;
    protected static readonly int IMPLIEDVOL;
    protected static readonly int DELTA;
    protected static readonly int GAMMA;
    protected static readonly int THETA;
    protected static readonly int VEGA;
    protected static readonly int RHO;

    public Property<DateTime> Time;
    public Property<double> Price;
    public Property<double> ImpliedVolatility;
    public Property<double> Delta;
    public Property<double> Gamma;
    public Property<double> Theta;
    public Property<double> Vega;
    public Property<double> Rho;

    public MsgGreeksTrade() {}
    public MsgGreeksTrade(byte[] data, int index) : base(data, index) {}

    public override void Deserialize(Byte[] buffer, int index)
    {
      base.Deserialize(buffer, index);
      Get(TIME, ref Time);
      Get(PRICE, ref Price);
      Get(IMPLIEDVOL, ref ImpliedVolatility);
      Get(DELTA, ref Delta);
      Get(GAMMA, ref Gamma);
      Get(THETA, ref Theta);
      Get(VEGA, ref Vega);
      Get(RHO, ref Rho);
    }

    public override byte[] Serialize()
    {
      base.Serialize();
      Set(TIME, Time);
      Set(PRICE, Price);
      Set(IMPLIEDVOL, ImpliedVolatility);
      Set(DELTA, Delta);
      Set(GAMMA, Gamma);
      Set(THETA, Theta);
      Set(VEGA, Vega);
      Set(RHO, Rho);
      return Data;
    }

    /// <summary>
    /// Rounds the price to four decimals and the volatility and greeks to two, so a Delta of 0.4567
    /// prints as 0.46. Time is not printed.
    /// </summary>
    public override string ToString() => "GreeksTrade|" + Symbol + "|" + Math.Round(Price, 4) + "|" + Math.Round(ImpliedVolatility, 2) + "|" + Math.Round(Delta, 2) + "|" + Math.Round(Gamma, 2) + "|" + Math.Round(Theta, 2) + "|" + Math.Round(Vega, 2) + "|" + Math.Round(Rho, 2);

    public override CS_MESSAGE Type => CS_MESSAGE.GREEKS_TRADE;

    /// <summary>
    /// Clears the base fields before those declared here.
    /// </summary>
    public override void Clear()
    {
      base.Clear();
      Time.Clear();
      Price.Clear();
      ImpliedVolatility.Clear();
      Delta.Clear();
      Gamma.Clear();
      Theta.Clear();
      Vega.Clear();
      Rho.Clear();
    }
  }
}
