// Stand-in for Sage 50's SDK: a company is a folder under $SAGE50_DATA with a text file of IDs or records per type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sage.Peachtree.API;

public enum AuthorizationResult { Denied, Granted }
public class CompanyIdentifier { public string Path; }
public class CompanyIdentifierList : List<CompanyIdentifier>;
public class PeachtreeSession
{
    internal static string Folder;
    internal static string File(object o) => System.IO.Path.Combine(Folder, o.GetType().Name.Replace("List", "") + ".txt");
    public void Begin(string applicationKey) { }
    public void End() { }
    public CompanyIdentifierList CompanyList() => [.. Directory.GetDirectories(Environment.GetEnvironmentVariable("SAGE50_DATA")).Select(s => new CompanyIdentifier { Path = s + "\\" })];
    public AuthorizationResult RequestAccess(CompanyIdentifier company) => AuthorizationResult.Granted;
    public Company Open(CompanyIdentifier company) { Folder = company.Path.TrimEnd('\\'); return new(); }
}
public class Company
{
    public Factories Factories = new();
    public void Close() { }
}
public class Factories
{
    public Factory<CustomerList> CustomerFactory = new();
    public Factory<VendorList> VendorFactory = new();
    public Factory<InventoryItemList> InventoryItemFactory = new();
    public Factory<SalesInvoice> SalesInvoiceFactory = new();
    public Factory<PurchaseOrder> PurchaseOrderFactory = new();
}
public class Factory<T> where T : new() { public T List() => new(); public T Create() => new(); }
public class Entity { public string ID, Key; }
public class Customer : Entity;
public class Vendor : Entity;
public class InventoryItem : Entity;
public class EntityList<T> : List<T> where T : Entity, new()
{
    public void Load() => AddRange(File.ReadLines(PeachtreeSession.File(this)).Where(s => s != "").Select(s => new T { ID = s, Key = s }));
}
public class CustomerList : EntityList<Customer>;
public class VendorList : EntityList<Vendor>;
public class InventoryItemList : EntityList<InventoryItem>;
public class Line { public string InventoryItemReference, Description; public decimal Quantity, UnitPrice, Amount; }
public class SalesInvoiceSalesLine : Line;
public class PurchaseOrderLine : Line;
public class Transaction<T> where T : Line, new()
{
    public DateTime Date;
    public string ReferenceNumber;
    protected string Party;
    protected List<T> Lines = [];
    protected T Add() { Lines.Add(new()); return Lines.Last(); }
    public void Save() => File.AppendAllLines(PeachtreeSession.File(this), Lines.Select(l => FormattableString.Invariant(
        $" {l.InventoryItemReference} {l.Quantity} {l.UnitPrice} {l.Amount} {l.Description}")).Prepend($"{ReferenceNumber} {Date:yyyy-MM-dd} {Party}"));
}
public class SalesInvoice : Transaction<SalesInvoiceSalesLine>
{
    public string CustomerReference { set => Party = value; }
    public SalesInvoiceSalesLine AddSalesLine() => Add();
}
public class PurchaseOrder : Transaction<PurchaseOrderLine>
{
    public string VendorReference { set => Party = value; }
    public PurchaseOrderLine AddLine() => Add();
}
