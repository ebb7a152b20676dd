/*
 * Carries option greeks for the bid and ask sides of a symbol's level-1 quote, in tagged form
 * only. Serialize and Deserialize pair each property with its index constant after the base
 * handles its own fields. ToString prints one side only, preferring bid whenever a bid price is
 * set.
 */
using System;

namespace Garmedex.Messages
{
  public class MsgGreeksLevel1 : MsgFeedSymbolBase
  {
    /// <summary>
    /// The index constants have no initializer here; Get and Set read them only after this static
    /// constructor has passed the type to SetFieldIndex.
    /// </summary>
    static MsgGreeksLevel1() { SetFieldIndex(typeof(MsgGreeksLevel1)); }

    protected static readonly int TIME;
    protected static readonly int BIDPRICE;
    protected static readonly int BIDIMPLIEDVOL;
    protected static readonly int BIDDELTA;
    protected static readonly int BIDGAMMA;
    protected static readonly int ASKPRICE;
    protected static readonly int ASKIMPLIEDVOL;
    protected static readonly int ASKDELTA;
    protected static readonly int ASKGAMMA;
    protected static readonly int BIDTHETA;
    protected static readonly int BIDVEGA;
    protected static readonly int BIDRHO;
    protected static readonly int ASKTHETA;
    protected static readonly int ASKVEGA;
    protected static readonly int ASKRHO;

    public Property<DateTime> Time;
    public Property<double> BidPrice;
    public Property<double> BidImpliedVolatility;
    public Property<double> BidDelta;
    public Property<double> BidGamma;
    public Property<double> AskPrice;
    public Property<double> AskImpliedVolatility;
    public Property<double> AskDelta;
    public Property<double> AskGamma;
    public Property<double> BidTheta;
    public Property<double> BidVega;
    public Property<double> BidRho;
    public Property<double> AskTheta;
    public Property<double> AskVega;
    public Property<double> AskRho;

    public MsgGreeksLevel1() {}
    public MsgGreeksLevel1(byte[] data, int index) : base(data, index) {}

    /// <summary>
    /// Each Get uses the constant that Serialize writes the same property under, so the two lists
    /// and Clear must change together.
    /// </summary>
    public override void Deserialize(Byte[] buffer, int index)
    {
      base.Deserialize(buffer, index);
      Get(TIME, ref Time);
      Get(BIDPRICE, ref BidPrice);
      Get(BIDIMPLIEDVOL, ref BidImpliedVolatility);
      Get(BIDDELTA, ref BidDelta);
      Get(BIDGAMMA, ref BidGamma);
      Get(ASKPRICE, ref AskPrice);
      Get(ASKIMPLIEDVOL, ref AskImpliedVolatility);
      Get(ASKDELTA, ref AskDelta);
      Get(ASKGAMMA, ref AskGamma);
      Get(BIDTHETA, ref BidTheta);
      Get(BIDVEGA, ref BidVega);
      Get(BIDRHO, ref BidRho);
      Get(ASKTHETA, ref AskTheta);
      Get(ASKVEGA, ref AskVega);
      Get(ASKRHO, ref AskRho);
    }

    /// <summary>
    /// Writes the base fields first and returns Data once every Set has run.
    /// </summary>
    public override byte[] Serialize()
    {
      base.Serialize();
      Set(TIME, Time);
      Set(BIDPRICE, BidPrice);
      Set(BIDIMPLIEDVOL, BidImpliedVolatility);
      Set(BIDDELTA, BidDelta);
      Set(BIDGAMMA, BidGamma);
      Set(ASKPRICE, AskPrice);
      Set(ASKIMPLIEDVOL, AskImpliedVolatility);
      Set(ASKDELTA, AskDelta);
      Set(ASKGAMMA, AskGamma);
      Set(BIDTHETA, BidTheta);
      Set(BIDVEGA, BidVega);
      Set(BIDRHO, BidRho);
      Set(ASKTHETA, AskTheta);
      Set(ASKVEGA, AskVega);
      Set(ASKRHO, AskRho);
      return Data;
    }

    /// <summary>
    /// With no bid price set, prints the ask price and greeks; otherwise it prints the bid side
    /// only. A message carrying both sides therefore never shows its ask values, and Time appears
    /// in neither form.
    /// </summary>
    public override String ToString()
    {
      if (!BidPrice.IsSet) return "GreeksLvl1Ask|" + Symbol + "|" + AskPrice + "|" + AskImpliedVolatility + "|" + AskDelta + "|" + AskGamma + "|" + AskTheta + "|" + AskVega + "|" + AskRho;
      return "GreeksLvl1Bid|" + Symbol + "|" + BidPrice + "|" + BidImpliedVolatility + "|" + BidDelta + "|" + BidGamma + "|" + BidTheta + "|" + BidVega + "|" + BidRho;
    }

    public override CS_MESSAGE Type => CS_MESSAGE.GREEKS_LEVEL1;

    /// <summary>
    /// Resets the base fields, then every property declared here, including Time.
    /// </summary>
    public override void Clear()
    {
      base.Clear();
      Time.Clear();
      BidPrice.Clear();
      BidImpliedVolatility.Clear();
      BidDelta.Clear();
      BidGamma.Clear();
      AskPrice.Clear();
      AskImpliedVolatility.Clear();
      AskDelta.Clear();
      AskGamma.Clear();
      BidTheta.Clear();
      BidVega.Clear();
      BidRho.Clear();
      AskTheta.Clear();
      AskVega.Clear();
      AskRho.Clear();
    }
  }
}
