/*
 * Backs the main window of a cheque-printing desktop app. It holds the cheque draft, bank,
 * alignment preset, printer, payee and license state as observable properties, and turns them into
 * a live on-screen preview, a direct print job or a PDF. Each database operation opens its own
 * short-lived context from the stored options, so no entity stays tracked between calls. Choosing
 * a bank loads that bank's presets, which loads the chosen preset's field positions, which
 * rebuilds the preview. Draft edits re-run the preview through the generated change hooks.
 * Printing above the free amount limit is blocked, and UpgradeRequired is raised, unless a stored
 * license has been verified.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrintChequePro.Desktop.Data;
using PrintChequePro.Desktop.Domain;
using PrintChequePro.Desktop.Printing;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text.Json;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.UI.Text;
using Windows.System;
using Windows.ApplicationModel.DataTransfer;
using WinRT.Interop;
using Microsoft.EntityFrameworkCore;
using PrintChequePro.Desktop.Licensing;

namespace PrintChequePro.Desktop.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    /// <summary>
    /// 96 device-independent pixels per inch divided by 25.4 mm per inch. For example, a field at X
    /// = 20 mm is drawn 20 × 3.7795… ≈ 75.6 DIPs from the left edge of the preview.
    /// </summary>
    private const double DipsPerMillimetre = 3.7795275590551185;
    /// <summary>
    /// The checks use a strict greater-than, so an amount of exactly 80,000 still prints without
    /// Pro and 80,000.01 does not.
    /// </summary>
    private static readonly decimal FreePrintAmountLimit = 80_000m;
    /// <summary>
    /// Each nudge step moves the field by this distance. The status message formats it with "0.0",
    /// so it reads "0.1 mm".
    /// </summary>
    private static readonly decimal AlignmentNudgeDistanceMm = 0.1m;
    /// <summary>
    /// These keys name rows in the AppSettings table. The preset preference stores a preset name,
    /// and the print count stores invariant-culture integer text.
    /// </summary>
    private const string PreferredAlignmentPresetSettingKey = "preferred-alignment-preset";
    private const string SuccessfulPrintCountSettingKey = "successful-print-count";

    /// <summary>
    /// LoadAlignmentPreset indexes this dictionary directly with each stored FieldKey. A field key
    /// that is missing here throws KeyNotFoundException while the preset loads.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> FieldLabels = new Dictionary<string, string>
    {
        ["date"] = "Date",
        ["payee"] = "Payee",
        ["amountFigures"] = "Amount in figures",
        ["bearer"] = "Bearer",
        ["amountWords"] = "Amount in words",
        ["crossing"] = "Crossing"
    };

    /// <summary>
    /// Sets the display, export and preview order through Array.IndexOf, which returns -1 for an
    /// unknown key and so sorts that key first. RefreshPreview looks up every key listed here, and
    /// import requires exactly this many distinct keys, so each preset must carry all six fields.
    /// </summary>
    private static readonly string[] FieldOrder =
    [
        "date", "payee", "amountFigures", "bearer", "amountWords", "crossing"
    ];

    /// <summary>
    /// Only the options are kept. Every operation creates and disposes its own
    /// PrintChequeProDbContext from them.
    /// </summary>
    private readonly DbContextOptions<PrintChequeProDbContext> _databaseOptions;

    /// <summary>
    /// Carries the parsed amount. OnDraftAmountChanged raises it once each time the amount rises
    /// above the limit, and PrintChequeAsync raises it on every blocked print attempt.
    /// </summary>
    public event EventHandler<UpgradeRequiredEventArgs>? UpgradeRequired;

    public MainWindowViewModel(DbContextOptions<PrintChequeProDbContext> databaseOptions)
    {
        _databaseOptions = databaseOptions;

        // CustomerFields is still empty here, so the preview refresh triggered by these two
        // assignments returns early without building anything.
        DraftDate = DateTime.Today;
        SelectedCrossing = CrossingOptions.First();

        // Selecting the first bank cascades through OnSelectedBankChanged into loading its presets
        // and field positions. If no bank exists, CustomerFields stays empty and the next
        // RefreshPreview call does nothing.
        LoadBanks();
        RefreshPreview();
        // No payee id is passed and nothing is selected yet, so SelectedPayee stays null and
        // DraftPayee is left empty.
        LoadPayees();

        // Reads and verifies the stored license so that IsProLicenseActivated is set before any
        // amount is checked against the free limit.
        RefreshActivationStatus();
        LoadSuccessfulPrintCount();
    }

    [ObservableProperty]
    private string _currentPage = "Write";

    [ObservableProperty]
    private string _currentPageTitle = "Write cheque";

    [ObservableProperty]
    private string _currentPageDescription = "Select a bank, enter the cheque details and print with confidence.";

    [ObservableProperty]
    private ObservableCollection<BankOption> _banks = [];

    [ObservableProperty]
    private BankOption? _selectedBank;

    [ObservableProperty]
    private ObservableCollection<FieldAlignmentViewModel> _customerFields = [];

    [ObservableProperty]
    private FieldAlignmentViewModel? _selectedAlignmentField;

    [ObservableProperty]
    private ObservableCollection<AlignmentPresetOption> _alignmentPresets = [];

    [ObservableProperty]
    private AlignmentPresetOption? _selectedAlignmentPreset;

    [ObservableProperty]
    private ObservableCollection<ChequePreviewFieldViewModel> _previewFields = [];

    [ObservableProperty]
    private string _alignmentStatus = "Select a bank and an alignment preset to review its positions.";

    /// <summary>
    /// Nullable because the bound date control can clear it. Every consumer falls back to today's
    /// date when it is null.
    /// </summary>
    [ObservableProperty]
    private DateTime? _draftDate = DateTime.Today;

    /// <summary>
    /// Exposes DraftDate as a DateTimeOffset, using today when DraftDate is null. Setting it keeps
    /// only the date part, so any time of day is dropped. OnDraftDateChanged raises the change
    /// notification for this property.
    /// </summary>
    public DateTimeOffset DraftDateValue
    {
        get => DraftDate ?? DateTime.Today;
        set => DraftDate = value.Date;
    }

    [ObservableProperty]
    private string _draftPayee = string.Empty;

    [ObservableProperty]
    private string _draftAmount = string.Empty;

    [ObservableProperty]
    private string _draftAmountWords = string.Empty;

    [ObservableProperty]
    private CrossingOption? _selectedCrossing;

    /// <summary>
    /// RefreshPreview and the print paths match these keys as literal strings. The first entry is
    /// the default after construction and after ClearCheque.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<CrossingOption> _crossingOptions =
    [
        new("crossAcPayeeBearer", "Cross + A/C Payee + Bearer"),
        new("crossAcPayeeNotNegotiableBearer", "Cross + A/C Payee + Not Negotiable + Bearer"),
        new("crossAcPayee", "Cross + A/C Payee"),
        new("crossOnly", "Cross only"),
        new("noCross", "No crossing")
    ];

    [ObservableProperty]
    private ObservableCollection<PrinterOption> _printers = [];

    [ObservableProperty]
    private PrinterOption? _selectedPrinter;

    [ObservableProperty]
    private string _printerHelperStatus = "Loading printers installed on this computer…";

    /// <summary>
    /// Computed once when the view model is created. Licenses are verified against this value, and
    /// CopyDeviceId places it on the clipboard.
    /// </summary>
    [ObservableProperty]
    private string _deviceId = DeviceIdentity.GetMachineHash();

    [ObservableProperty]
    private string _activationStatus = "No Pro license is active. Cheques up to LKR 80,000 can be printed free.";

    [ObservableProperty]
    private bool _isProLicenseActivated;

    [ObservableProperty]
    private string _licenseStatusTitle = "Free printing is active";

    [ObservableProperty]
    private string _licenseStatusDescription = "Print cheques up to LKR 80,000 without a license. Activate Pro for higher-value cheques.";

    [ObservableProperty]
    private string _licensePurchasedDate = "";

    [ObservableProperty]
    private bool _isActivatingLicense;

    /// <summary>
    /// Computed from IsActivatingLicense. OnIsActivatingLicenseChanged raises its change
    /// notification, because the generator only notifies for the backing field.
    /// </summary>
    public string ActivationButtonText => IsActivatingLicense
        ? "Uploading license key…"
        : "Upload license key";

    [ObservableProperty]
    private string _printStatus = "Select a printer in Printer setup before printing.";

    /// <summary>
    /// Mirrors the persisted count. LoadSuccessfulPrintCount sets it at start-up, and
    /// IncrementSuccessfulPrintCount updates it only after the database write succeeds.
    /// </summary>
    [ObservableProperty]
    private int _successfulPrintCount;

    [ObservableProperty]
    private bool _isPrinting;

    [ObservableProperty]
    private ObservableCollection<PayeeOption> _payees = [];

    [ObservableProperty]
    private PayeeOption? _selectedPayee;

    [ObservableProperty]
    private string _newPayeeName = string.Empty;

    [ObservableProperty]
    private string _payeeStatus = string.Empty;

    [ObservableProperty]
    private ObservableCollection<PayeeOption> _payeeSuggestions = [];

    /// <summary>
    /// Works two ways with each PayeeOption.IsSelected. The two handlers below keep them in step,
    /// and _updatingPayeeSelection stops them from feeding each other.
    /// </summary>
    [ObservableProperty]
    private bool _areAllPayeesSelected;

    /// <summary>
    /// Set while either selection handler is writing, so that a change made by one handler is
    /// ignored by the other instead of bouncing back.
    /// </summary>
    private bool _updatingPayeeSelection;
    /// <summary>
    /// True after the upgrade prompt has fired for the current over-limit amount. It resets when
    /// the amount drops to or below the limit, stops parsing, or Pro is active, so the prompt can
    /// fire again later.
    /// </summary>
    private bool _upgradePromptShown;
    /// <summary>
    /// The preset whose fields are currently in CustomerFields. SelectedAlignmentPreset can change
    /// without loading anything, so save, reset, import and export go by this field rather than by
    /// the selection.
    /// </summary>
    private AlignmentPresetOption? _loadedAlignmentPreset;

    public string SelectedPresetLabel => SelectedAlignmentPreset?.Name ?? "Not selected";

    /// <summary>
    /// Shows the printer and preset label when a printer is chosen, and otherwise the prompt to
    /// pick one.
    /// </summary>
    private string ReadyToPrintStatus => SelectedPrinter is not null
        ? $"Ready to print to {SelectedPrinter.Name} using {SelectedPresetLabel}."
        : "Select a printer in Printer setup before printing.";

    public AlignmentPresetOption? LoadedAlignmentPreset => _loadedAlignmentPreset;

    /// <summary>
    /// Only an editable preset can report unsaved changes. Built-in presets load their fields as
    /// read-only and always return false here.
    /// </summary>
    public bool HasUnsavedAlignmentChanges => _loadedAlignmentPreset is { IsBuiltIn: false }
        && CustomerFields.Any(field => field.HasUnsavedChanges);

    /// <summary>
    /// Loading replaces CustomerFields with fresh values from the database, so any unsaved edits on
    /// the previous preset are dropped.
    /// </summary>
    public void ActivateAlignmentPreset(AlignmentPresetOption preset)
    {
        SelectedAlignmentPreset = preset;
        LoadAlignmentPreset(preset.Id);
    }

    /// <summary>
    /// Returns true without writing anything when nothing is pending. It returns false when the
    /// save fails, and in that case AlignmentStatus already holds the reason.
    /// </summary>
    public bool SavePendingAlignmentChanges()
    {
        if (!HasUnsavedAlignmentChanges)
        {
            return true;
        }

        if (!TrySaveSelectedEditablePreset(out _))
        {
            return false;
        }

        foreach (var field in CustomerFields)
        {
            field.MarkAsSaved();
        }

        return true;
    }

    /// <summary>
    /// Re-reads the loaded preset's positions from the database, which discards the edits and
    /// restores the selection to that preset.
    /// </summary>
    public void DiscardPendingAlignmentChanges()
    {
        if (_loadedAlignmentPreset is null)
        {
            return;
        }

        SelectedAlignmentPreset = _loadedAlignmentPreset;
        LoadAlignmentPreset(_loadedAlignmentPreset.Id);
    }

    /// <summary>
    /// Setting SelectedPayee already copies the name into DraftPayee through
    /// OnSelectedPayeeChanged. That update rebuilds suggestions for the new text, so the list is
    /// cleared last.
    /// </summary>
    [RelayCommand]
    private void UsePayeeSuggestion(PayeeOption payee)
    {
        if (payee is null)
        {
            return;
        }

        SelectedPayee = payee;
        DraftPayee = payee.DisplayName;
        PayeeSuggestions = [];
    }

    /// <summary>
    /// The Payees page reloads the list from the database on each visit. Any other page leaves the
    /// in-memory list as it was.
    /// </summary>
    [RelayCommand]
    private void Navigate(string page)
    {
        CurrentPage = page;

        if (page == "Payees")
        {
            LoadPayees();
        }

        (CurrentPageTitle, CurrentPageDescription) = page switch
        {
            "Payees" => ("Payees", "Manage saved payees stored only on this PC."),
            "Templates" => ("Bank presets", "Choose a bank and an alignment preset to review or adjust positions."),
            "Printers" => ("Printer setup", "Choose a connected Windows printer. Cheque Print Pro sends cheques to it directly."),
            "License" => ("License activation", "Print up to LKR 80,000 free, or activate Pro for higher-value cheques."),
            "About" => ("About Renletix", "Meet the team behind Cheque Print Pro and explore our digital solutions."),
            _ => ("Write cheque", "Select a bank, enter the cheque details and print with confidence.")
        };
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. The selection keeps the previously chosen
    /// printer if it is still installed, otherwise uses the Windows default printer, otherwise the
    /// first printer. An empty list leaves SelectedPrinter null.
    /// </summary>
    public Task LoadInstalledPrintersAsync()
    {
        try
        {
            var printers = DirectPrinter.GetInstalledPrinters();
            var options = printers
                .Select(printer => new PrinterOption(
                    printer.Name,
                    printer.IsDefault ? $"{printer.Name} (Default)" : printer.Name))
                .ToList();

            // Read before the list is replaced, since a bound ComboBox clears the selection then.
            var previousPrinterName = SelectedPrinter?.Name;
            Printers = new ObservableCollection<PrinterOption>(options);
            SelectedPrinter = options.FirstOrDefault(option => option.Name == previousPrinterName)
                ?? options.FirstOrDefault(option => printers.First(printer => printer.Name == option.Name).IsDefault)
                ?? options.FirstOrDefault();

            PrinterHelperStatus = options.Count == 0
                ? "Windows did not return any installed printers."
                : $"{options.Count} installed printer(s) found. Cheque Print Pro prints directly to the selected printer.";
        }
        catch (System.Exception ex)
        {
            // When enumeration fails, the list is emptied and the selection is cleared, so the
            // print guard blocks printing until a refresh succeeds.
            Printers = [];
            SelectedPrinter = null;
            PrinterHelperStatus = $"Installed printers could not be loaded: {ex.Message}";
        }

        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task RefreshPrintersAsync() => LoadInstalledPrintersAsync();

    [RelayCommand]
    private async Task PrepareChequePaperAsync()
    {
        if (SelectedPrinter is null)
        {
            PrinterHelperStatus = "Select a printer first.";
            return;
        }

        PrinterHelperStatus = $"Cheque size is set directly for {SelectedPrinter.Name}: 89 × 178 mm portrait paper with the cheque layout rotated for printing.";
    }

    [RelayCommand]
    private void CopyDeviceId()
    {
        // Wraps DeviceId in a DataPackage and places it on the system clipboard for the user to
        // paste.
        var data = new DataPackage();
        data.SetText(DeviceId);
        Clipboard.SetContent(data);
    }

    [RelayCommand]
    private async Task ImportActivationFileAsync()
    {
        if (IsActivatingLicense)
        {
            return;
        }

        try
        {
            // Desktop pickers need the owning window handle. A missing main window throws here,
            // and the general catch below turns that into a status message.
            var hwnd = WindowNative.GetWindowHandle(App.MainWindowInstance
                ?? throw new InvalidOperationException("The app window is not available."));

            var filePath = NativeLicenseFilePicker.Pick(hwnd);
            if (filePath is null)
            {
                ActivationStatus = "License activation was cancelled.";
                return;
            }

            // The busy flag is set only after a file is chosen, so cancelling never shows the
            // uploading text. The finally block clears it on every path.
            IsActivatingLicense = true;
            ActivationStatus = "Checking your license key…";
            // Holds the busy state for 350 ms before the file is read, so the status text is
            // visible while checking runs.
            await Task.Delay(350);

            var text = await File.ReadAllTextAsync(filePath);
            var verifier = new OfflineLicenseVerifier();
            // Verification runs before the store is written. If it throws, nothing is saved and
            // any license already stored stays as it is.
            verifier.Verify(text, DeviceId);

            var store = new LicenseStore();
            store.Save(text);

            // Re-reads the text just saved and verifies it again, which sets IsProLicenseActivated
            // and the license title, description and issue date.
            RefreshActivationStatus();
            ActivationStatus = "Pro license activated successfully.";
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            // A cryptographic failure during verification is reported as a key that does not match
            // this Device ID. Any other failure shows the exception message.
            ActivationStatus = "This license key is not valid for this Device ID.";
        }
        catch (System.Exception ex)
        {
            ActivationStatus = $"The license key could not be activated: {ex.Message}";
        }
        finally
        {
            IsActivatingLicense = false;
        }
    }

    [RelayCommand]
    private void OpenPurchaseWebsite()
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = "https://shop.example/product/print-cheque-pro-cheque-printing-windows-software/",
            UseShellExecute = true
        });
    }

    [RelayCommand]
    private async Task PrintChequeAsync()
    {
        if (IsPrinting)
        {
            return;
        }

        if (SelectedBank is null || SelectedPrinter is null)
        {
            PrintStatus = "Select both a bank and a printer before printing.";
            return;
        }

        if (string.IsNullOrWhiteSpace(DraftPayee) || string.IsNullOrWhiteSpace(DraftAmount) || string.IsNullOrWhiteSpace(DraftAmountWords))
        {
            PrintStatus = "Complete payee, amount, and amount in words before printing.";
            return;
        }

        // Commas are removed before parsing. For example, "1,20,000.50" becomes 120000.50, which
        // is above 80,000, so without Pro the print stops here.
        if (!IsProLicenseActivated && TryGetDraftAmount(DraftAmount, out var amount) && amount > FreePrintAmountLimit)
        {
            PrintStatus = "A Pro license is required to print cheques above LKR 80,000.";
            UpgradeRequired?.Invoke(this, new UpgradeRequiredEventArgs(amount));
            return;
        }

        try
        {
            IsPrinting = true;
            PrintStatus = $"Sending cheque directly to {SelectedPrinter.Name}…";
            // Reads the bank template and the selected preset fresh from the database. Unsaved
            // edits in CustomerFields therefore do not affect the printed positions.
            var selectedTemplate = GetSelectedAlignmentTemplate();

            // When no crossing is selected, the key defaults to "crossAcPayee", the same fallback
            // that RefreshPreview uses.
            var cheque = new ChequeDraft(
                DraftPayee.Trim(),
                ChequeAmountWords.FormatAmount(DraftAmount),
                DraftAmountWords.Trim(),
                DateOnly.FromDateTime(DraftDate ?? DateTime.Today),
                SelectedCrossing?.Key ?? "crossAcPayee");

            // The printer returns its own result message, which replaces the "Sending…" status.
            PrintStatus = await DirectPrinter.PrintAsync(
                SelectedPrinter.Name,
                selectedTemplate.Template,
                selectedTemplate.Preset,
                cheque);

            // Runs only when PrintAsync completes without throwing, so failed prints are never
            // counted.
            IncrementSuccessfulPrintCount();
        }
        catch (System.Exception ex)
        {
            PrintStatus = $"The cheque could not be printed: {ex.Message}";
        }
        finally
        {
            IsPrinting = false;
        }
    }

    /// <summary>
    /// Each reset assignment triggers its change hook. Clearing the amount regenerates the
    /// amount-in-words text from empty input and resets the upgrade-prompt flag.
    /// </summary>
    [RelayCommand]
    private void ClearCheque()
    {
        DraftPayee = string.Empty;
        DraftAmount = string.Empty;
        DraftAmountWords = string.Empty;
        DraftDate = DateTime.Today;
        SelectedCrossing = CrossingOptions.First();
        PrintStatus = ReadyToPrintStatus;
    }

    [RelayCommand]
    private async Task DownloadPreviewPdfAsync()
    {
        if (SelectedBank is null || SelectedAlignmentPreset is null)
        {
            PrintStatus = "Select a bank and alignment preset before downloading a PDF.";
            return;
        }

        // The suggested file name is the bank name in lower case with spaces turned into hyphens,
        // followed by the draft date as yyyy-MM-dd.
        var picker = new Windows.Storage.Pickers.FileSavePicker
        {
            SuggestedFileName = $"{SelectedBank.Name.Replace(" ", "-").ToLowerInvariant()}-{(DraftDate ?? DateTime.Today):yyyy-MM-dd}"
        };
        picker.FileTypeChoices.Add("PDF document", [".pdf"]);
        WinRT.Interop.InitializeWithWindow.Initialize(picker,
            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindowInstance
                ?? throw new InvalidOperationException("The app window is not available.")));

        var file = await picker.PickSaveFileAsync();
        if (file is null)
        {
            return;
        }

        try
        {
            var selected = GetSelectedAlignmentTemplate();
            var cheque = new ChequeDraft(
                DraftPayee.Trim(),
                ChequeAmountWords.FormatAmount(DraftAmount),
                DraftAmountWords.Trim(),
                DateOnly.FromDateTime(DraftDate ?? DateTime.Today),
                SelectedCrossing?.Key ?? "crossAcPayee");

            ChequePdfExporter.Save(file.Path, selected.Template, selected.Preset, cheque);
            PrintStatus = "Cheque PDF downloaded.";
        }
        catch (System.Exception ex)
        {
            PrintStatus = $"The cheque PDF could not be created: {ex.Message}";
        }
    }

    /// <summary>
    /// Adds a payee after a duplicate check on the normalized name. For example, "  corner   shop"
    /// and "CORNER SHOP" both normalize to "CORNER SHOP" and count as the same payee.
    /// </summary>
    [RelayCommand]
    private void AddPayee()
    {
        var proposedName = NewPayeeName.Trim();
        var normalizedName = NormalizePayee(proposedName);
        if (string.IsNullOrWhiteSpace(normalizedName))
        {
            PayeeStatus = "Enter a payee name before adding it.";
            return;
        }

        using var context = new PrintChequeProDbContext(_databaseOptions);
        var existing = context.Payees.SingleOrDefault(payee => payee.NormalizedName == normalizedName);
        if (existing is not null)
        {
            // An existing match is selected instead of being added again. The selection hook also
            // copies its display name into DraftPayee.
            SelectedPayee = new PayeeOption(existing.Id, existing.DisplayName, existing.CreatedAt);
            PayeeStatus = $"{existing.DisplayName} is already saved.";
            return;
        }

        var payee = new Payee
        {
            DisplayName = proposedName,
            NormalizedName = normalizedName
        };

        context.Payees.Add(payee);
        context.SaveChanges();

        NewPayeeName = string.Empty;
        // The Id is read after SaveChanges, and passing it makes LoadPayees select the new payee.
        LoadPayees(payee.Id);
        PayeeStatus = $"{payee.DisplayName} was added to your saved payees.";
    }

    [RelayCommand]
    private void RemovePayee()
    {
        var selectedPayees = Payees.Where(payee => payee.IsSelected).ToList();

        if (selectedPayees.Count == 0)
        {
            PayeeStatus = "Select one or more payees to remove.";
            return;
        }

        using var context = new PrintChequeProDbContext(_databaseOptions);
        var selectedIds = selectedPayees.Select(payee => payee.Id).ToHashSet();
        var payees = context.Payees
            .Where(payee => selectedIds.Contains(payee.Id))
            .ToList();

        context.Payees.RemoveRange(payees);
        context.SaveChanges();

        SelectedPayee = null;
        LoadPayees();
        PayeeStatus = payees.Count == 1
            ? $"{payees[0].DisplayName} was removed from saved payees."
            : $"{payees.Count} payees were removed from saved payees.";
    }

    /// <summary>
    /// Validation failures are thrown to the caller instead of being written to PayeeStatus. The
    /// duplicate check skips this payee's own row, so changing only the case or spacing of its name
    /// is allowed.
    /// </summary>
    public void RenamePayee(Guid payeeId, string proposedName)
    {
        var trimmedName = proposedName.Trim();
        var normalizedName = NormalizePayee(trimmedName);
        if (string.IsNullOrWhiteSpace(normalizedName))
        {
            throw new InvalidOperationException("Enter a payee name before saving.");
        }

        using var context = new PrintChequeProDbContext(_databaseOptions);
        var payee = context.Payees.SingleOrDefault(item => item.Id == payeeId)
            ?? throw new InvalidOperationException("This payee no longer exists.");

        var duplicate = context.Payees.Any(item => item.Id != payeeId && item.NormalizedName == normalizedName);
        if (duplicate)
        {
            throw new InvalidOperationException("A saved payee already uses that name.");
        }

        payee.DisplayName = trimmedName;
        payee.NormalizedName = normalizedName;
        context.SaveChanges();
        LoadPayees(payeeId);
        PayeeStatus = $"{trimmedName} was updated and saved locally.";
    }

    /// <summary>
    /// Banks are listed by name. Selecting the first one triggers OnSelectedBankChanged, and an
    /// empty table leaves SelectedBank null with no presets loaded.
    /// </summary>
    private void LoadBanks()
    {
        using var context = new PrintChequeProDbContext(_databaseOptions);
        Banks = new ObservableCollection<BankOption>(
            context.BankTemplates
                .OrderBy(template => template.Name)
                .Select(template => new BankOption(template.Id, template.Name))
                .ToList());

        SelectedBank = Banks.FirstOrDefault();
    }

    private void RefreshActivationStatus()
    {
        try
        {
            var store = new LicenseStore();
            var licenseText = store.Read();

            if (string.IsNullOrWhiteSpace(licenseText))
            {
                IsProLicenseActivated = false;
                LicenseStatusTitle = "Free printing is active";
                LicenseStatusDescription = "Print cheques up to LKR 80,000 without a license. Activate Pro for higher-value cheques.";
                LicensePurchasedDate = "";
                return;
            }

            var verifier = new OfflineLicenseVerifier();
            var payload = verifier.Verify(licenseText, DeviceId);
            IsProLicenseActivated = true;
            LicenseStatusTitle = "Pro license activated";
            LicenseStatusDescription = $"{payload.Edition} license active for this device.";
            LicensePurchasedDate = $"Purchased / issued {payload.IssuedAt.LocalDateTime:dd MMM yyyy}";
            ActivationStatus = "Pro license activated successfully.";
        }
        catch
        {
            IsProLicenseActivated = false;
            LicenseStatusTitle = "Free printing is active";
            LicenseStatusDescription = "Print cheques up to LKR 80,000 without a license. Activate Pro for higher-value cheques.";
            LicensePurchasedDate = "";
            ActivationStatus = "No valid activation file has been imported.";
        }
    }

    private void LoadPayees(Guid? selectedPayeeId = null)
    {
        using var context = new PrintChequeProDbContext(_databaseOptions);
        var payees = context.Payees
            .OrderBy(payee => payee.DisplayName)
            .Select(payee => new PayeeOption(payee.Id, payee.DisplayName, payee.CreatedAt))
            .ToList();

        foreach (var payee in payees)
        {
            payee.PropertyChanged += PayeeOption_PropertyChanged;
        }

        Payees = new ObservableCollection<PayeeOption>(payees);
        // Resetting select-all runs its change hook, which unticks every item in the new list.
        AreAllPayeesSelected = false;
        SelectedPayee = payees.FirstOrDefault(payee => payee.Id == selectedPayeeId)
            ?? payees.FirstOrDefault(payee => payee.Id == SelectedPayee?.Id);
    }

    private void PayeeOption_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(PayeeOption.IsSelected) || _updatingPayeeSelection)
        {
            return;
        }

        _updatingPayeeSelection = true;
        AreAllPayeesSelected = Payees.Count > 0 && Payees.All(payee => payee.IsSelected);
        _updatingPayeeSelection = false;
    }

    partial void OnAreAllPayeesSelectedChanged(bool value)
    {
        if (_updatingPayeeSelection)
        {
            return;
        }

        _updatingPayeeSelection = true;
        foreach (var payee in Payees)
        {
            payee.IsSelected = value;
        }
        _updatingPayeeSelection = false;
    }

    partial void OnSelectedPayeeChanged(PayeeOption? value)
    {
        if (value is not null)
        {
            DraftPayee = value.DisplayName;
        }
    }

    partial void OnSelectedBankChanged(BankOption? value)
    {
        if (value is not null)
        {
            LoadCustomerPreset(value.Id);
        }
    }

    partial void OnSelectedAlignmentFieldChanged(FieldAlignmentViewModel? value)
    {
        NudgeSelectedAlignmentFieldCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedAlignmentPresetChanged(AlignmentPresetOption? value)
    {
        OnPropertyChanged(nameof(SelectedPresetLabel));
        if (SelectedPrinter is not null)
        {
            PrintStatus = ReadyToPrintStatus;
        }
    }

    partial void OnDraftDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(DraftDateValue));
        RefreshPreview();
    }

    partial void OnDraftPayeeChanged(string value)
    {
        RefreshPreview();
        UpdatePayeeSuggestions(value);
    }

    partial void OnDraftAmountChanged(string value)
    {
        DraftAmountWords = ChequeAmountWords.FromAmount(value);
        RefreshPreview();

        if (!TryGetDraftAmount(value, out var amount) || amount <= FreePrintAmountLimit || IsProLicenseActivated)
        {
            _upgradePromptShown = false;
            return;
        }

        if (!_upgradePromptShown)
        {
            _upgradePromptShown = true;
            UpgradeRequired?.Invoke(this, new UpgradeRequiredEventArgs(amount));
        }
    }

    partial void OnDraftAmountWordsChanged(string value)
    {
        RefreshPreview();
    }

    partial void OnSelectedCrossingChanged(CrossingOption? value)
    {
        RefreshPreview();
    }

    partial void OnSelectedPrinterChanged(PrinterOption? value)
    {
        PrintStatus = ReadyToPrintStatus;
    }

    partial void OnIsActivatingLicenseChanged(bool value)
    {
        OnPropertyChanged(nameof(ActivationButtonText));
    }

    private void UpdatePayeeSuggestions(string? text)
    {
        var normalized = NormalizePayee(text!);
        PayeeSuggestions = string.IsNullOrWhiteSpace(normalized)
            ? []
            : new ObservableCollection<PayeeOption>(
                Payees
                    .Where(payee => payee.DisplayName.Contains(text!.Trim(), StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(payee.DisplayName, text!.Trim(), StringComparison.OrdinalIgnoreCase))
                    .Take(3));
    }

    private void LoadCustomerPreset(Guid templateId)
    {
        using var context = new PrintChequeProDbContext(_databaseOptions);

        var presets = context.BankTemplates
            .Include(item => item.Presets)
            .ThenInclude(preset => preset.Fields)
            .Single(item => item.Id == templateId)
            .Presets
            .OrderBy(preset => Array.IndexOf(SeedData.PresetNames, preset.Name))
            .Select(preset => new AlignmentPresetOption(preset.Id, preset.Name, preset.IsBuiltIn))
            .ToList();

        AlignmentPresets = new ObservableCollection<AlignmentPresetOption>(presets);
        var preferredPresetName = GetPreferredAlignmentPresetName();
        SelectedAlignmentPreset = presets.FirstOrDefault(preset => string.Equals(preset.Name, preferredPresetName, StringComparison.OrdinalIgnoreCase))
            ?? presets.FirstOrDefault(preset => preset.Name == SeedData.InkTankPresetName)
            ?? presets.FirstOrDefault();

        if (SelectedAlignmentPreset is not null)
        {
            LoadAlignmentPreset(SelectedAlignmentPreset.Id);
        }
    }

    public void SavePreferredAlignmentPreset()
    {
        if (SelectedAlignmentPreset is null)
        {
            return;
        }

        using var context = new PrintChequeProDbContext(_databaseOptions);
        var setting = context.AppSettings.SingleOrDefault(item => item.Key == PreferredAlignmentPresetSettingKey);
        if (setting is null)
        {
            context.AppSettings.Add(new AppSetting
            {
                Key = PreferredAlignmentPresetSettingKey,
                Value = SelectedAlignmentPreset.Name
            });
        }
        else
        {
            setting.Value = SelectedAlignmentPreset.Name;
        }

        context.SaveChanges();
        AlignmentStatus = $"{SelectedAlignmentPreset.Name} is now the default preset saved on this PC.";
    }

    private string? GetPreferredAlignmentPresetName()
    {
        using var context = new PrintChequeProDbContext(_databaseOptions);
        return context.AppSettings
            .AsNoTracking()
            .SingleOrDefault(item => item.Key == PreferredAlignmentPresetSettingKey)?.Value;
    }

    private void LoadSuccessfulPrintCount()
    {
        using var context = new PrintChequeProDbContext(_databaseOptions);
        var value = context.AppSettings
            .AsNoTracking()
            .SingleOrDefault(item => item.Key == SuccessfulPrintCountSettingKey)?.Value;

        SuccessfulPrintCount = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var count)
            && count >= 0
                ? count
                : 0;
    }

    private void IncrementSuccessfulPrintCount()
    {
        using var context = new PrintChequeProDbContext(_databaseOptions);
        var setting = context.AppSettings.SingleOrDefault(item => item.Key == SuccessfulPrintCountSettingKey);
        var nextCount = SuccessfulPrintCount + 1;
        if (setting is null)
        {
            context.AppSettings.Add(new AppSetting
            {
                Key = SuccessfulPrintCountSettingKey,
                Value = nextCount.ToString(CultureInfo.InvariantCulture)
            });
        }
        else
        {
            setting.Value = nextCount.ToString(CultureInfo.InvariantCulture);
        }

        context.SaveChanges();
        SuccessfulPrintCount = nextCount;
    }

    private void LoadAlignmentPreset(Guid presetId)
    {
        if (SelectedBank is null)
        {
            return;
        }

        using var context = new PrintChequeProDbContext(_databaseOptions);
        var template = context.BankTemplates
            .Include(item => item.Presets)
            .ThenInclude(preset => preset.Fields)
            .Single(item => item.Id == SelectedBank.Id);

        // Every bank template must have exactly one ink tank preset, because Single throws if it
        // is missing or repeated.
        var inkTankPreset = template.Presets.Single(preset => preset.Name == SeedData.InkTankPresetName);
        var selectedPreset = template.Presets.Single(preset => preset.Id == presetId);
        _loadedAlignmentPreset = AlignmentPresets.Single(option => option.Id == presetId);
        var fields = selectedPreset.Fields
            .OrderBy(field => Array.IndexOf(FieldOrder, field.FieldKey))
            .Select(field => new FieldAlignmentViewModel(
                field.FieldKey,
                FieldLabels[field.FieldKey],
                field.XMm,
                field.YMm,
                inkTankPreset.Fields.Single(source => source.FieldKey == field.FieldKey).XMm,
                inkTankPreset.Fields.Single(source => source.FieldKey == field.FieldKey).YMm,
                field.FontSizePt,
                field.Alignment,
                selectedPreset.IsBuiltIn))
            .ToList();

        foreach (var field in fields)
        {
            field.PropertyChanged += CustomerFieldChanged;
        }

        CustomerFields = new ObservableCollection<FieldAlignmentViewModel>(fields);
        // Clearing the selected field also disables nudging until a field from the new list is
        // picked.
        SelectedAlignmentField = null;
        AlignmentStatus = selectedPreset.IsBuiltIn
            ? $"{selectedPreset.Name} is selected."
            : $"{selectedPreset.Name} is stored locally for {template.Name}. Select Save alignment to keep changes.";
        RefreshPreview();
    }

    private void CustomerFieldChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is not (nameof(FieldAlignmentViewModel.XMm) or nameof(FieldAlignmentViewModel.YMm)))
        {
            return;
        }

        RefreshPreview();
        if (HasUnsavedAlignmentChanges)
        {
            AlignmentStatus = $"{_loadedAlignmentPreset!.Name} has unsaved changes.";
        }
    }

    [RelayCommand]
    private void SaveCustomerAlignment()
    {
        if (!SavePendingAlignmentChanges())
        {
            return;
        }

        var presetName = _loadedAlignmentPreset!.Name;
        AlignmentStatus = $"{presetName} was saved locally for {SelectedBank!.Name}.";
        RefreshPreview();
    }

    /// <summary>
    /// Nudging needs a selected field that belongs to an editable preset.
    /// </summary>
    private bool CanNudgeSelectedAlignmentField() => SelectedAlignmentField is not null && !SelectedAlignmentField.IsReadOnly;

    [RelayCommand(CanExecute = nameof(CanNudgeSelectedAlignmentField))]
    private void NudgeSelectedAlignmentField(string direction)
    {
        var field = SelectedAlignmentField;
        if (field is null)
        {
            return;
        }

        switch (direction)
        {
            case "Up":
                field.YMm -= AlignmentNudgeDistanceMm;
                break;
            case "Down":
                field.YMm += AlignmentNudgeDistanceMm;
                break;
            case "Left":
                field.XMm -= AlignmentNudgeDistanceMm;
                break;
            case "Right":
                field.XMm += AlignmentNudgeDistanceMm;
                break;
            default:
                return;
        }

        AlignmentStatus = $"{field.Label} moved {direction.ToLowerInvariant()} by {AlignmentNudgeDistanceMm:0.0} mm.";
    }

    [RelayCommand]
    private void ResetCustomerAlignment()
    {
        if (!TryGetSelectedEditablePreset(out var selectedPresetId))
        {
            return;
        }

        var selectedPresetName = SelectedAlignmentPreset!.Name;
        var bankId = SelectedBank!.Id;
        using var context = new PrintChequeProDbContext(_databaseOptions);
        var templates = context.BankTemplates
            .Include(item => item.Presets)
            .ThenInclude(preset => preset.Fields)
            .ToList();

        foreach (var template in templates)
        {
            var inkTankPreset = template.Presets.Single(preset => preset.Name == SeedData.InkTankPresetName);
            var selectedPreset = template.Presets.Single(preset => preset.Name == selectedPresetName);

            foreach (var field in selectedPreset.Fields)
            {
                var source = inkTankPreset.Fields.Single(item => item.FieldKey == field.FieldKey);
                field.XMm = source.XMm;
                field.YMm = source.YMm;
                field.Alignment = source.Alignment;
            }
        }

        context.SaveChanges();
        // Reloading the presets may pick the stored preferred preset, so the reset preset is
        // activated again right after.
        LoadCustomerPreset(bankId);
        ActivateAlignmentPreset(AlignmentPresets.Single(preset => preset.Name == selectedPresetName));
        AlignmentStatus = $"{selectedPresetName} was reset to Ink tank printer values for every bank and saved locally.";
    }

    [RelayCommand]
    private void ShowCalibrationGuide() =>
        AlignmentStatus = "Select Preset 1 or Preset 2. Print a plain-paper test, measure the X/Y difference, then save the corrections locally.";

    [RelayCommand]
    private async Task ExportSelectedAlignmentPresetAsync()
    {
        if (!TryGetSelectedEditablePreset(out var selectedPresetId))
        {
            return;
        }

        if (SelectedBank is null || SelectedAlignmentPreset is null)
        {
            return;
        }

        var picker = new Windows.Storage.Pickers.FileSavePicker
        {
            SuggestedFileName = $"{SafeFileName(SelectedBank.Name)}-{SafeFileName(SelectedAlignmentPreset.Name)}"
        };
        picker.FileTypeChoices.Add("Cheque Print Pro alignment preset", [".json"]);
        InitializeWithWindow.Initialize(picker,
            WindowNative.GetWindowHandle(App.MainWindowInstance
                ?? throw new InvalidOperationException("The app window is not available.")));

        var file = await picker.PickSaveFileAsync();
        if (file is null)
        {
            return;
        }

        try
        {
            using var context = new PrintChequeProDbContext(_databaseOptions);
            var template = context.BankTemplates
                .Include(item => item.Presets)
                .ThenInclude(preset => preset.Fields)
                .Single(item => item.Id == SelectedBank.Id);
            var preset = template.Presets.Single(item => item.Id == selectedPresetId);
            var export = new AlignmentPresetExport(
                1,
                template.Name,
                preset.Name,
                preset.Fields
                    .OrderBy(field => Array.IndexOf(FieldOrder, field.FieldKey))
                    .Select(field => new AlignmentPresetFieldExport(field.FieldKey, field.XMm, field.YMm, field.Alignment))
                    .ToList());

            await Windows.Storage.FileIO.WriteTextAsync(file,
                JsonSerializer.Serialize(export, new JsonSerializerOptions { WriteIndented = true }));
            AlignmentStatus = $"{preset.Name} was exported as a local alignment file.";
        }
        catch (Exception ex)
        {
            AlignmentStatus = $"The preset could not be exported: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task ImportSelectedAlignmentPresetAsync()
    {
        if (!TryGetSelectedEditablePreset(out var selectedPresetId))
        {
            return;
        }

        if (SelectedBank is null || SelectedAlignmentPreset is null)
        {
            return;
        }

        var picker = new Windows.Storage.Pickers.FileOpenPicker();
        picker.FileTypeFilter.Add(".json");
        InitializeWithWindow.Initialize(picker,
            WindowNative.GetWindowHandle(App.MainWindowInstance
                ?? throw new InvalidOperationException("The app window is not available.")));

        var file = await picker.PickSingleFileAsync();
        if (file is null)
        {
            return;
        }

        try
        {
            var json = await Windows.Storage.FileIO.ReadTextAsync(file);
            var export = JsonSerializer.Deserialize<AlignmentPresetExport>(json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                })
                ?? throw new InvalidOperationException("The selected file is not a Cheque Print Pro preset file.");

            if (export.Schema != 1 ||
                !string.Equals(export.BankName, SelectedBank.Name, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("This preset file belongs to a different bank.");
            }

            if (!string.Equals(export.PresetName, SelectedAlignmentPreset.Name, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"This file is for {export.PresetName}, not {SelectedAlignmentPreset.Name}.");
            }

            // Counts alone do not prove the keys are the six expected ones. The per-key lookup
            // below rejects any key this preset does not have.
            if (export.Fields.Count != FieldOrder.Length ||
                export.Fields.Select(field => field.Key).Distinct(StringComparer.OrdinalIgnoreCase).Count() != FieldOrder.Length)
            {
                throw new InvalidOperationException("The preset file has incomplete alignment fields.");
            }

            using var context = new PrintChequeProDbContext(_databaseOptions);
            var template = context.BankTemplates
                .Include(item => item.Presets)
                .ThenInclude(preset => preset.Fields)
                .Single(item => item.Id == SelectedBank.Id);
            var preset = template.Presets.Single(item => item.Id == selectedPresetId);

            foreach (var imported in export.Fields)
            {
                var field = preset.Fields.SingleOrDefault(item =>
                        string.Equals(item.FieldKey, imported.Key, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException($"The field '{imported.Key}' is not valid for this preset.");
                field.XMm = imported.XMm;
                field.YMm = imported.YMm;
                // A blank alignment in the file keeps the stored alignment, while X and Y are
                // always replaced.
                field.Alignment = string.IsNullOrWhiteSpace(imported.Alignment) ? field.Alignment : imported.Alignment;
            }

            context.SaveChanges();
            // Reloading replaces CustomerFields with the imported values, dropping any unsaved
            // edits.
            LoadAlignmentPreset(selectedPresetId);
            AlignmentStatus = $"{preset.Name} was imported and saved locally for {template.Name}.";
        }
        catch (Exception ex)
        {
            AlignmentStatus = $"The preset could not be imported: {ex.Message}";
        }
    }

    private (BankTemplate Template, AlignmentPreset Preset) GetSelectedAlignmentTemplate()
    {
        if (SelectedBank is null || SelectedAlignmentPreset is null)
        {
            throw new InvalidOperationException("Select a bank and alignment preset first.");
        }

        using var context = new PrintChequeProDbContext(_databaseOptions);
        var template = context.BankTemplates
            .Include(item => item.Presets)
            .ThenInclude(preset => preset.Fields)
            .Single(item => item.Id == SelectedBank.Id);

        return (template, template.Presets.Single(preset => preset.Id == SelectedAlignmentPreset.Id));
    }

    private void RefreshPreview()
    {
        if (CustomerFields.Count == 0)
        {
            return;
        }

        // ToDictionary throws on a repeated field key, and the positions lookup below throws on a
        // missing one.
        var positions = CustomerFields.ToDictionary(field => field.Key, StringComparer.OrdinalIgnoreCase);
        var crossKey = SelectedCrossing?.Key ?? "crossAcPayee";
        // "crossOnly" and "noCross" both fall to the empty default, so neither shows crossing text
        // in the preview.
        var crossingText = crossKey switch
        {
            "crossAcPayee" or "crossAcPayeeBearer" => "A/C PAYEE ONLY",
            "crossAcPayeeNotNegotiableBearer" => "NOT NEGOTIABLE\nA/C PAYEE ONLY",
            _ => string.Empty
        };
        var values = new Dictionary<string, (string Text, Windows.UI.Text.FontWeight Weight, double Rotation)>
        {
            // The date is drawn as eight digits, day then month then year, with no separators.
            ["date"] = ((DraftDate ?? DateTime.Today).ToString("ddMMyyyy"), FontWeights.Normal, 0),
            ["payee"] = (DraftPayee, FontWeights.SemiBold, 0),
            ["amountFigures"] = (ChequeAmountWords.FormatAmount(DraftAmount), FontWeights.Normal, 0),
            ["bearer"] = (crossKey is "crossAcPayeeBearer" or "crossAcPayeeNotNegotiableBearer" ? "XXXX" : string.Empty, FontWeights.SemiBold, 0),
            ["amountWords"] = (DraftAmountWords, FontWeights.Normal, 0),
            ["crossing"] = (crossingText, FontWeights.SemiBold, -35)
        };

        PreviewFields = new ObservableCollection<ChequePreviewFieldViewModel>(
            FieldOrder.Select(key =>
            {
                var field = positions[key];
                var value = values[key];
                // The bearer text is shifted 3 mm lower in the preview, which is about 11.3 DIPs.
                var bearerOffset = key == "bearer" ? 3.0 * DipsPerMillimetre : 0.0;
                // Millimetres are converted with DipsPerMillimetre, and font points with 96/72.
                // For example, 12 pt becomes 16 DIPs. The crossing text is rotated −35 degrees.
                return new ChequePreviewFieldViewModel(
                    key,
                    value.Text,
                    (double)field.XMm * DipsPerMillimetre,
                    (double)field.YMm * DipsPerMillimetre + bearerOffset,
                    (double)WidthFor(key) * DipsPerMillimetre,
                    (double)field.FontSize * 96.0 / 72.0,
                    ToTextAlignment(field.Alignment),
                    value.Weight,
                    value.Rotation);
            }));
    }

    /// <summary>
    /// Box width in millimetres for each field. An unknown key gets 50 mm.
    /// </summary>
    private static decimal WidthFor(string key) => key switch
    {
        "date" => 40.5m,
        "payee" => 88.5m,
        "amountFigures" => 50.6m,
        "bearer" => 24m,
        "amountWords" => 88.5m,
        "crossing" => 54m,
        _ => 50m
    };

    /// <summary>
    /// Parses the stored alignment name ignoring case, so "center" becomes Center. Anything
    /// unrecognised falls back to Left.
    /// </summary>
    private static Microsoft.UI.Xaml.TextAlignment ToTextAlignment(string alignment)
        => Enum.TryParse<Microsoft.UI.Xaml.TextAlignment>(alignment, ignoreCase: true, out var parsed)
            ? parsed
            : Microsoft.UI.Xaml.TextAlignment.Left;

    /// <summary>
    /// Commas are removed and only a decimal point is allowed, under invariant culture. For
    /// example, "1,250.75" parses to 1250.75, while "-5" fails.
    /// </summary>
    private static bool TryGetDraftAmount(string value, out decimal amount) =>
        decimal.TryParse(value.Replace(",", string.Empty).Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount);

    /// <summary>
    /// Trims, upper-cases and collapses inner whitespace runs to single spaces. For example, " a
    /// b " becomes "A B".
    /// </summary>
    private static string NormalizePayee(string value)
    {
        return Regex.Replace(value.Trim().ToUpperInvariant(), @"\s+", " ");
    }

    private static string SafeFileName(string value) =>
        Regex.Replace(value.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');

    /// <summary>
    /// Goes by the loaded preset rather than the selection. It writes the reason to AlignmentStatus
    /// and returns Guid.Empty when it refuses.
    /// </summary>
    private bool TryGetSelectedEditablePreset(out Guid presetId)
    {
        presetId = Guid.Empty;

        if (SelectedBank is null || _loadedAlignmentPreset is null)
        {
            AlignmentStatus = "Select a bank and Preset 1 or Preset 2 first.";
            return false;
        }

        if (_loadedAlignmentPreset.IsBuiltIn)
        {
            AlignmentStatus = "Select Preset 1 or Preset 2 to edit, import, export, or save local values.";
            return false;
        }

        presetId = _loadedAlignmentPreset.Id;
        return true;
    }

    private bool TrySaveSelectedEditablePreset(out AlignmentPreset? savedPreset)
    {
        savedPreset = null;

        if (!TryGetSelectedEditablePreset(out var selectedPresetId))
        {
            return false;
        }

        try
        {
            using var context = new PrintChequeProDbContext(_databaseOptions);
            var selectedBankId = SelectedBank!.Id;
            // Single throws unless the preset belongs to the selected bank and is not built-in.
            // The catch below reports that.
            savedPreset = context.AlignmentPresets
                .AsNoTracking()
                .Single(preset =>
                    preset.Id == selectedPresetId &&
                    preset.BankTemplateId == selectedBankId &&
                    !preset.IsBuiltIn);

            using var transaction = context.Database.BeginTransaction();

            foreach (var editedField in CustomerFields)
            {
                // ExecuteUpdate writes straight to the database, bypassing change tracking, and
                // each call must hit exactly one row. A mismatch throws before Commit, and
                // disposing the uncommitted transaction rolls back the earlier field updates.
                var updatedRows = context.FieldPositions
                    .Where(field => field.AlignmentPresetId == selectedPresetId && field.FieldKey == editedField.Key)
                    .ExecuteUpdate(setters => setters
                        .SetProperty(field => field.XMm, editedField.XMm)
                        .SetProperty(field => field.YMm, editedField.YMm)
                        .SetProperty(field => field.Alignment, editedField.Alignment));

                if (updatedRows != 1)
                {
                    throw new InvalidOperationException($"The local {editedField.Label} position could not be found for this preset.");
                }
            }

            transaction.Commit();

            // Reads the rows back after commit and compares X and Y exactly, and alignment
            // ordinally. A mismatch at this point throws even though the writes are already
            // committed.
            var savedFields = context.FieldPositions
                .AsNoTracking()
                .Where(field => field.AlignmentPresetId == selectedPresetId)
                .ToDictionary(field => field.FieldKey, StringComparer.OrdinalIgnoreCase);

            foreach (var editedField in CustomerFields)
            {
                if (!savedFields.TryGetValue(editedField.Key, out var saved) ||
                    saved.XMm != editedField.XMm ||
                    saved.YMm != editedField.YMm ||
                    !string.Equals(saved.Alignment, editedField.Alignment, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException($"The local {editedField.Label} position could not be verified after saving.");
                }
            }

            // Fields are marked saved only after the read-back matches, so
            // HasUnsavedAlignmentChanges stays true after any failure.
            foreach (var editedField in CustomerFields)
            {
                editedField.MarkAsSaved();
            }

            return true;
        }
        catch (Exception ex)
        {
            AlignmentStatus = $"The local preset could not be saved: {ex.Message}";
            return false;
        }
    }
}
