/*
 * Runs the counting workflow by sending commands and reading tenant-scoped read-model
 * repositories. Starting a session is one command send. Submitting final counts for a location
 * deletes that location's current-stock rows, sends a final CountItem for each fully counted item
 * and clears the temporary last-count rows. It then reads current stock again to fill vendor
 * orders, and ends by completing the counting session. After sending CreateVendorOrder, the code
 * waits a fixed half second and re-queries, relying on the new order already being in the read
 * model by then.
 */
using B3.CQRS.Core.CQRS;
using B3.Data.Core.Repositories;
using Inventory.Core.Contracts;
using Inventory.Core.Domain.CountingSession.Commands;
using Inventory.Core.Domain.InventoryItem.Commands;
using Inventory.Core.Domain.VendorOrder.Commands;
using NodaTime;

namespace Inventory.Core.Domain.Services;

#pragma warning disable MA0018 // Do not declare static members on generic types
public class CountingDomainService
{
  readonly B3.Common.Logging.IErrorLogger _errorLogger;
  readonly ICommandSender _commandSender;
  /// <summary>
  /// Each cache gives out a repository per tenant code, and the methods fetch a repository on every
  /// call instead of holding one.
  /// </summary>
  readonly IEntityRepositoryCache<Domain.InventoryItem.ReadModel.CurrentStock, Guid> _currentStockRepositoryCache;
  readonly IEntityRepositoryCache<Domain.InventoryItem.ReadModel.InventoryTemporaryItemLastCountAtLocation, Guid> _inventoryItemLastCountRepositoryCache;
  readonly IEntityRepositoryCache<Domain.VendorOrder.ReadModel.VendorOrderRecord, Guid> _vendorOrderRecordRepositoryCache;
  readonly IEntityRepositoryCache<Domain.Location.ReadModel.LocationRecord, Guid> _locationRepositoryCache;

  public CountingDomainService(
    B3.Common.Logging.IErrorLogger errorLogger,
    ICommandSender commandSender,
    IEntityRepositoryCache<Domain.InventoryItem.ReadModel.CurrentStock, Guid> currentStockRepositoryCache,
    IEntityRepositoryCache<Domain.InventoryItem.ReadModel.InventoryTemporaryItemLastCountAtLocation, Guid> inventoryItemLastCountRepositoryCache,
    IEntityRepositoryCache<Domain.VendorOrder.ReadModel.VendorOrderRecord, Guid> vendorOrderRecordRepositoryCache,
    IEntityRepositoryCache<Domain.Location.ReadModel.LocationRecord, Guid> locationRepositoryCache)
  {
    _errorLogger = errorLogger;
    _commandSender = commandSender;
    _currentStockRepositoryCache= currentStockRepositoryCache;
    _inventoryItemLastCountRepositoryCache = inventoryItemLastCountRepositoryCache;
    _vendorOrderRecordRepositoryCache = vendorOrderRecordRepositoryCache;
    _locationRepositoryCache = locationRepositoryCache;

  }

  /// <summary>
  /// Starts a counting session.
  /// </summary>
  public async Task StartCountingSession(string tenantCode, StartCountingSession startCountingSession, CancellationTokenSource? cancellationTokenSource)
  {
    // A missing source is replaced by one linked to CancellationToken.None, which nothing here
    // ever cancels.
    if (cancellationTokenSource == null)
    {
      cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.None);
    }

    await _commandSender.SendCommand(startCountingSession, tenantCode, cancellationTokenSource.Token);
    // The method returns only after a fixed 500 ms pause that follows the send.
    await Task.Delay(500);
  }

  /// <summary>
  /// Submit final counts, to clear out and apply counts for any previous locations and update all vendor orders and issue the CompleteCountingSession command on the Counting Session.
  /// </summary>
  public async Task SubmitFinalCountsForLocation(string tenantCode, SubmitFinalCountsRequest submitFinalCountsRequest, CancellationTokenSource? cancellationTokenSource, IProgress<(string message, int percent)> progress)
  {
    if (cancellationTokenSource == null)
    {
      cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.None);
    }

    // Progress is reported at 10 and 30 here, then at 50, and at 70 only for automated locations;
    // nothing reports 100.
    progress.Report(($"Deleting old counts for location '{submitFinalCountsRequest.LocationFriendlyID}'..", 10));

    var currentStockRepository = await _currentStockRepositoryCache.GetRepositoryForTenant(tenantCode);

    if (currentStockRepository == null)
    {
      throw new NullReferenceException("currentStockRepository");
    }

    // All current-stock rows for the location are removed before any count is sent, and the early
    // returns below do not restore them.
    await currentStockRepository.DeleteBy("LocationFriendlyID", submitFinalCountsRequest.LocationFriendlyID);

    progress.Report(($"Counting {submitFinalCountsRequest.Items.Count()} items..", 30));

    var tasks = new List<Task>();
    foreach (var item in submitFinalCountsRequest.Items)
    {
      // Null quantities are logged as friendly errors and skipped, yet they still count toward
      // ItemsCountedTotal, which uses Items.Length.
      if (item.ItemQuantity == null)
      {
        _errorLogger.AddToErrorLog(new B3.Common.ErrorHandling.Exceptions.SimpleFriendlyException($"Item '{item.ItemName}' has null quantity.  It was excluded from the count.", ""), B3.Common.Logging.LogMetaData.Create(tenantCode, item.ItemName));
        continue;
      }
      // Cancellation only skips the sends still to come; sends already started hold the same
      // token.
      if (cancellationTokenSource.IsCancellationRequested)
      {
        continue;
      }
      // Items flagged as partial counts get no command here at all.
      if (!item.IsPartialCount)
      {
        var countingCommand = new CountItem
        {
          ID = Guid.NewGuid(),
          CountingSessionID = submitFinalCountsRequest.CountingSessionID,
          AggregateID = item.InventoryItemID,
          CreatedBy = submitFinalCountsRequest.SubmittedBy,
          Qty = item.ItemQuantity!.Value,
          Unit = item.Unit,
          IsFinalSubmitCount = true,
          IsPartialCount = false,
          LocationFriendlyID = submitFinalCountsRequest.LocationFriendlyID
        };

        // Sends start without an await, so all CountItem commands run at once. WhenAll below waits
        // for every one and then rethrows the first failure.
        tasks.Add(_commandSender.SendCommand(countingCommand, tenantCode, cancellationTokenSource.Token));
      }
    }

    // An early return here leaves the started sends unawaited. It also skips clearing temporary
    // counts, building vendor orders and completing the session.
    if (cancellationTokenSource.IsCancellationRequested)
    {
      return;
    }
    await Task.WhenAll(tasks);


    var lastCountItemTemporaryRepository = await _inventoryItemLastCountRepositoryCache.GetRepositoryForTenant(tenantCode);

    if (lastCountItemTemporaryRepository == null)
    {
      throw new NullReferenceException("inventoryItemLastCountRepository");
    }

    // Temporary last-count rows are deleted by location, not by CountingSessionID, and only after
    // every CountItem send has finished.
    await lastCountItemTemporaryRepository.DeleteBy("LocationFriendlyID", submitFinalCountsRequest.LocationFriendlyID);

    if (cancellationTokenSource.IsCancellationRequested)
    {
      return;
    }
    // The submission date is turned into a local NodaTime date, and vendor orders are matched by
    // that date, so one vendor on one local date shares one order.
    await FinishFinalCountingAllItemsForLocation(submitFinalCountsRequest.LocationFriendlyID, SystemFunctions.DateTimeFunctions.ToLocalDate(submitFinalCountsRequest.DateOfSubmission), tenantCode, submitFinalCountsRequest.SubmittedBy, progress);

    // The total counts every submitted item. Example: 12 items, 1 null and 2 partial, send 9
    // CountItem commands but report 12.
    var completeCountingSessionCommand = new CompleteCountingSession
    {
      ID = Guid.NewGuid(),
      AggregateID = submitFinalCountsRequest.CountingSessionID,
      LocationFriendlyID = submitFinalCountsRequest.LocationFriendlyID,
      CreatedBy = submitFinalCountsRequest.SubmittedBy,
      ItemsCountedTotal = submitFinalCountsRequest.Items.Length,
      Source = submitFinalCountsRequest.Source,
      Platform = submitFinalCountsRequest.Platform
    };

    // Unlike the vendor-order sends, this send uses the caller's token.
    await _commandSender.SendCommand(completeCountingSessionCommand, tenantCode, cancellationTokenSource.Token);

    await Task.Delay(500);
  }

#pragma warning restore MA0018 // Do not declare static members on generic types

  /// <summary>
  /// Turns each current-stock row with a positive quantity on order into a line on a vendor order
  /// for its preferred vendor and the submission date. It creates the order when none matches, then
  /// places the orders if the location is automated. All sends here use CancellationToken.None.
  /// </summary>
  async Task FinishFinalCountingAllItemsForLocation(string locationFriendlyID, LocalDate dateOfSubmission, string tenantCode, string createdBy, IProgress<(string message, int percent)> progress)
  {
    var currentStockRepository = await _currentStockRepositoryCache.GetRepositoryForTenant(tenantCode);
    var vendorOrderRecordRepository = await _vendorOrderRecordRepositoryCache.GetRepositoryForTenant(tenantCode);

    if (currentStockRepository == null)
    {
      throw new NullReferenceException("currentStockRepository");
    }
    if (vendorOrderRecordRepository == null)
    {
      throw new NullReferenceException("vendorOrderRecordRepository");
    }

    // Sorting by preferred vendor and then sort number adds a vendor's lines one after another in
    // sort order. A null result becomes an empty loop.
    var allItemsForLocation = (await currentStockRepository.GetBy("LocationFriendlyID", locationFriendlyID))?.OrderBy(x => x.PreferredVendor).ThenBy(x => x.SortNumber).ToArray();
    var activeVendorOrderIDs = new List<Guid>();

    progress.Report(($"Creating vendor orders and adding items to them..", 50));
    foreach (var currentStock in allItemsForLocation ?? [])
    {
      // Rows with zero or negative QuantityOnOrder add no line, and QuantityOnOrder becomes
      // RequestedQuantity below.
      if (currentStock.QuantityOnOrder <= 0)
      {
        //skip
        continue;
      }
      // Two Status parameters joined with "OR" select Active or New orders. The query runs again
      // for each item, so it sees orders created for earlier items.
      var activeVendorOrderRecordsParameters = new Tuple<string, object>[]{new Tuple<string, object>("Status", Domain.VendorOrder.Model.OrderStatus.Active.ToString()),
                                                                           new Tuple<string, object>("Status", Domain.VendorOrder.Model.OrderStatus.New.ToString())};

      var vendorOrders = (await vendorOrderRecordRepository.GetBy(activeVendorOrderRecordsParameters, "OR")).ToArray();

      // A match needs the same vendor text and order date. TiedToLocationFriendlyID is not
      // compared, so a matching order from another location is reused.
      var foundVendorOrderRecordForVendor = vendorOrders.FirstOrDefault(x => x.Vendor == currentStock.PreferredVendor && x.OrderDate == dateOfSubmission);

      if (foundVendorOrderRecordForVendor == null)
      {
        // newVendorOrderID becomes the new order's aggregate ID; the other GUID identifies the
        // command itself.
        var newVendorOrderID = Guid.NewGuid();
        var newVendorOrderCommand = new CreateVendorOrder
        {
          ID = Guid.NewGuid(),
          AggregateID = newVendorOrderID,
          CreatedBy = createdBy,
          Vendor = currentStock.PreferredVendor,
          OrderDate = dateOfSubmission,
          TiedToLocationFriendlyID = locationFriendlyID
        };

        await _commandSender.SendCommand(newVendorOrderCommand, tenantCode, CancellationToken.None);

        // If the new order is not readable after this fixed wait, the exception below is thrown,
        // even when the command succeeded.
        await Task.Delay(500);

        vendorOrders = (await vendorOrderRecordRepository.GetBy(activeVendorOrderRecordsParameters, "OR")).ToArray();
        foundVendorOrderRecordForVendor = vendorOrders.FirstOrDefault(x => x.Vendor == currentStock.PreferredVendor && x.OrderDate == dateOfSubmission);

        if (foundVendorOrderRecordForVendor == null)
        {
          throw new Exception($"Vendor Order not found, despite issuing CreateVendorOrder command. Vendor Order AggregateID should be: {newVendorOrderID}");
        }
      }

      // The line goes to the found record's _id, which serves as the aggregate ID here and in
      // PlaceVendorOrder.
      var addItemToVendorOrderCommand = new AddItemToVendorOrder
      {
        ID = Guid.NewGuid(),
        AggregateID = foundVendorOrderRecordForVendor._id,
        ItemName = currentStock.InventoryItemName,
        LocationFriendlyID = locationFriendlyID,
        RequestedQuantity = currentStock.QuantityOnOrder,
        Unit = currentStock.Unit,
        Vendor = currentStock.PreferredVendor,
        CreatedBy = createdBy
      };

      await _commandSender.SendCommand(addItemToVendorOrderCommand, tenantCode, CancellationToken.None);

      // Each order is listed once. Example: three items for vendor A and one for vendor B on one
      // date yield two IDs.
      if (!activeVendorOrderIDs.Contains(foundVendorOrderRecordForVendor._id))
      {
        activeVendorOrderIDs.Add(foundVendorOrderRecordForVendor._id);
      }
    }

    // Because of the null-forgiving operator, a null repository throws NullReferenceException on
    // this call instead of a named error.
    var locationRecord = await (await _locationRepositoryCache.GetRepositoryForTenant(tenantCode))!.GetByFriendlyID(locationFriendlyID);

    if (locationRecord == null)
    {
      throw new Exception($"CountingDomainService: FinishFinalCountingAllItemsForLocation(): Location '{locationFriendlyID}' not found in tenant '{tenantCode}'");
    }
    // Orders are placed only when the mode is ByLocation and at least one order got a line in this
    // run; otherwise they are left unplaced.
    if (locationRecord.IsAutomatedVendorOrdersEnabled && activeVendorOrderIDs.Count > 0)
    {
      progress.Report(($"Location is automated. Placing vendor orders..", 70));

      foreach (var vendorOrderID in activeVendorOrderIDs)
      {
        var placeVendorOrderCommand = new PlaceVendorOrder
        {
          ID = Guid.NewGuid(),
          AggregateID = vendorOrderID,
          CreatedBy = createdBy,
          TiedToLocationFriendlyID = locationFriendlyID
        };

        await _commandSender.SendCommand(placeVendorOrderCommand, tenantCode, CancellationToken.None);
      }
    }
  }
}
