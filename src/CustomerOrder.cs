/*
 * Serializable record linking a customer, their menu item and served status.
 */
using System;

[Serializable]
public class CustomerOrder
{
    public CustomerController customer;
    public MenuItemData menuItem;
    public bool isServed;
}
