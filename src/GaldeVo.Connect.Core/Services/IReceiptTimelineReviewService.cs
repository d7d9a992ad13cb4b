/*
 * Declares one synchronous call that returns a receipt timeline review guide for a given time.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IReceiptTimelineReviewService
{
    ReceiptTimelineReviewGuide GetGuide(DateTimeOffset generatedUtc);
}
